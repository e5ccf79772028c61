/*
 * Creates or edits one customer, starting from a blank model, a stored customer Id or a saved
 * work-in-progress copy. On load it rejects a stored customer whose database copy is newer. It
 * then hooks navigation and exit and makes the model follow categories. Moving to the category,
 * address, email or phone pages keeps the work-in-progress record. Any other navigation stops
 * following categories unless it was cancelled, and deletes the record, as a normal exit also
 * does.
 */
using KSMVVM.WPF;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Inventory.Program
{
    public partial class SingleCustomerPage : BasePage
    {
        private SingleCustomerViewModel _model;

        /// <summary>
        /// Uses a blank model for a new customer, and the title keeps its default.
        /// </summary>
        public SingleCustomerPage()
        {
            InitializeComponent();

            _model = SingleCustomerViewModel.NewModel(new PageNavigationService(this));
            DataContext = _model;
        }

        public SingleCustomerPage(long id)
        {
            InitializeComponent();

            Title = InterfaceResources.SingleCustomerPage_TitleExisting;
            _model = SingleCustomerViewModel.ExistingModel(id, new PageNavigationService(this));
            DataContext = _model;
        }

        public SingleCustomerPage(Customer workInProgress)
        {
            InitializeComponent();

            Title = InterfaceResources.SingleCustomerPage_TitleExisting;
            _model = SingleCustomerViewModel.FromWorkInProgress(workInProgress, new PageNavigationService(this));
            DataContext = _model;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            NavigationService.Navigating -= NavigationService_Navigating;

            // Navigating to the category, address, email, or phone number pages keeps the work in progress.
            // Otherwise, delete any work in progress.
            // Back, refresh and URI navigation carry no content yet.
            Type navigatingTo = e.Content?.GetType();
            // A null navigatingTo matches none of the four types, so those navigations reach the
            // cleanup below.
            if (navigatingTo == typeof(SingleCustomerCategoryPage) || navigatingTo == typeof(SingleAddressPage) ||
                navigatingTo == typeof(SingleEmailPage) || navigatingTo == typeof(SinglePhoneNumberPage))
            {
                return;
            }

            // The page is left for good unless that navigation was cancelled.
            if (!e.Cancel)
            {
                // This pairs with the FollowCategories(true) call in the load handler.
                _model.FollowCategories(false);
            }

            if (_model.Customer.Id != default(long))
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }

        public override bool SupportsCommand(string name)
        {
            // Save is the only command this page offers; every other name returns false.
            return name == "Save";
        }

        public override bool WillLoseDataOnNavigate
        {
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        /// <summary>
        /// Forwarded to the view model, in the same way as WillLoseDataOnNavigate.
        /// </summary>
        public override bool SuppressNavigationWarning
        {
            get { return _model.SuppressNavigationWarning; }
            set { _model.SuppressNavigationWarning = value; }
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_model.Customer.Id != default(long))
            {
                DateTime lastModifiedOnDatabase = PersistenceContainer.Customer.GetCustomerLastModified(_model.Customer.Id).GetValueOrDefault(DateTime.MinValue);
                // A missing timestamp counts as DateTime.MinValue on either side. Equal values
                // load normally, and only a strictly newer stored time shows the error.
                if (_model.Customer.LastModified.GetValueOrDefault(DateTime.MinValue) < lastModifiedOnDatabase)
                {
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            // Reset on every load, so a suppression from an earlier visit does not carry over.
            SuppressNavigationWarning = false;
            NavigationService.Navigating += NavigationService_Navigating;
            Application.Current.Exit += Current_Exit;
            // Called last, after the staleness check has passed, so an expired page never starts
            // following categories.
            _model.FollowCategories(true);
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                NavigationService.Navigating -= NavigationService_Navigating;
            }
            Application.Current.Exit -= Current_Exit;
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            // Only exit code 0 clears the record; other exit codes keep it.
            if (_model.Customer.Id != default(long) && e.ApplicationExitCode == 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }

        private void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking Enter as handled makes handlers later on the routed event's path skip it,
            // unless they were registered to receive handled events.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
