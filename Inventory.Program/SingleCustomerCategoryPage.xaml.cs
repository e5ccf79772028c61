/*
 * Edits one category of a customer, which may be a new category or an existing one. On load it
 * compares the customer's last-modified time, then the category's, with the database. If either
 * stored copy is newer, it swaps in an error page. Otherwise it hooks navigation and exit, so that
 * a forward navigation or a normal exit deletes the customer's work-in-progress record, while
 * going back leaves it in place.
 */
using KSMVVM.WPF;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using Inventory.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Inventory.Program
{
    public sealed partial class SingleCustomerCategoryPage : BasePage, IValidatablePage
    {
        private SingleCustomerCategoryViewModel _model;

        /// <summary>
        /// Chains to the main constructor with a fresh CustomerCategory, for adding a category.
        /// </summary>
        public SingleCustomerCategoryPage(Customer customer) : this(new CustomerCategory(), customer)
        {
        }

        public SingleCustomerCategoryPage(CustomerCategory category, Customer customer)
        {
            InitializeComponent();

            _model = new SingleCustomerCategoryViewModel(new PageNavigationService(this), this, category, customer);
            DataContext = _model;
            // Set only after the model exists, because the property reads and writes the model.
            WillLoseDataOnNavigate = true;
        }

        /// <summary>
        /// The flag is kept on the view model, so the page and model read one value.
        /// </summary>
        public override bool WillLoseDataOnNavigate
        {
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        /// <summary>
        /// The page counts as valid only while the discount box carries no validation error.
        /// </summary>
        public bool IsPageValid { get { return !Validation.GetHasError(DiscountTextBox); } }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_model.Customer.Id != default(long))
            {
                DateTime lastModifiedOnDatabase = PersistenceContainer.Customer.GetCustomerLastModified(_model.Customer.Id).GetValueOrDefault(DateTime.MinValue);
                // Missing timestamps count as DateTime.MinValue, so a local copy with no timestamp
                // is stale against any stored timestamp.
                if (_model.Customer.LastModified.GetValueOrDefault(DateTime.MinValue) < lastModifiedOnDatabase)
                {
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            // Runs only after the customer check passed; a category with a zero Id skips it.
            if (_model.Category.Id != default(long))
            {
                DateTime lastModifiedOnDatabase = PersistenceContainer.Customer.GetCategoryLastModified(_model.Category.Id).GetValueOrDefault(DateTime.MinValue);
                if (_model.Category.LastModified.GetValueOrDefault(DateTime.MinValue) < lastModifiedOnDatabase)
                {
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            Application.Current.Exit += Current_Exit;
            NavigationService.Navigating += NavigationService_Navigating;
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Exit -= Current_Exit;
            // NavigationService can be null once the page is detached, so it is checked before
            // unhooking.
            if (NavigationService != null)
            {
                NavigationService.Navigating -= NavigationService_Navigating;
            }
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            if (_model.Customer.Id != default(long) && e.ApplicationExitCode == 0)
            {
                // The work-in-progress record is keyed by the customer Id, not the category Id.
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Removes itself first, so it runs at most once per load.
            NavigationService.Navigating -= NavigationService_Navigating;

            if (e.NavigationMode == NavigationMode.Back)
            {
                // There's nothing to do; normal navigation
                return;
            }

            if (_model.Customer.Id != default(long))
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Customer>(_model.Customer.Id);
            }
        }
    }
}
