/*
 * Adds or edits one inventory item through a SingleItemViewModel made in one of three ways: new,
 * loaded by id, or resumed from a draft. On load, the page compares the item with the database's
 * last-modified time, and if the stored row is newer, it replaces itself with an error page.
 * Otherwise it watches navigation and application exit, and deletes the item's draft when the page
 * is left or the program closes normally. The data-loss flags are forwarded to the view model, and
 * Save is the only menu command it offers.
 */
using KSMVVM.WPF;
using Inventory.Common.InventoryInformation;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using Inventory.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Inventory.Program
{
    /// <summary>
    /// Adds or edits one inventory item. The draft is kept while editing and dropped when the
    /// page is left for good.
    /// </summary>
    public partial class SingleItemPage : BasePage, IValidatablePage
    {
        private SingleItemViewModel _model;

        public SingleItemPage()
        {
            InitializeComponent();

            _model = SingleItemViewModel.NewModel(new PageNavigationService(this), this);
            DataContext = _model;
        }

        public SingleItemPage(long id)
        {
            InitializeComponent();

            _model = SingleItemViewModel.ExistingModel(id, new PageNavigationService(this), this);
            DataContext = _model;
        }

        public SingleItemPage(InventoryItem workInProgress)
        {
            InitializeComponent();

            _model = SingleItemViewModel.FromWorkInProgress(workInProgress, new PageNavigationService(this), this);
            DataContext = _model;
        }

        public override bool SupportsCommand(string name)
        {
            return name == "Save";
        }

        /// <summary>
        /// Forwarded so that the base class's navigation prompt reads the view model's state.
        /// </summary>
        public override bool WillLoseDataOnNavigate
        {
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        public override bool SuppressNavigationWarning
        {
            get { return _model.SuppressNavigationWarning; }
            set { _model.SuppressNavigationWarning = value; }
        }

        /// <summary>
        /// Valid while none of the number boxes has a binding validation error.
        /// </summary>
        public bool IsPageValid
        {
            get
            {
                return !Validation.GetHasError(unitPriceTextBox) && !Validation.GetHasError(costTextBox)
                    && !Validation.GetHasError(markupTextBox) && !Validation.GetHasError(quantityTextBox)
                    && !Validation.GetHasError(lowStockTextBox);
            }
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Removed at the first Navigating event, so this handler runs once for each load.
            NavigationService.Navigating -= NavigationService_Navigating;

            // The duplicate warning page saves this item and comes back, so the draft stays.
            if (e.Content is WarningPage)
            {
                return;
            }

            // A zero Id is skipped, since drafts are deleted by Id.
            if (_model.Item.Id != default(long))
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<InventoryItem>(_model.Item.Id);
            }
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_model.Item.Id != default(long))
            {
                // A missing time counts as DateTime.MinValue, and the page counts as expired when
                // the database time is later; for example, an item read at 10:00 whose row changed
                // at 10:05 shows the expired-data page.
                DateTime lastModifiedOnDatabase = PersistenceContainer.Inventory.GetItemLastModified(_model.Item.Id).GetValueOrDefault(DateTime.MinValue);
                if (_model.Item.LastModified.GetValueOrDefault(DateTime.MinValue) < lastModifiedOnDatabase)
                {
                    // Cleared first so that the base prompt does not ask before the error page
                    // replaces this one.
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            // Reset on each load, so a warning that was suppressed earlier is asked again.
            SuppressNavigationWarning = false;
            NavigationService.Navigating += NavigationService_Navigating;
            Application.Current.Exit += Current_Exit;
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
            // Only a clean exit discards the item's draft.
            if (_model.Item.Id != default(long) && e.ApplicationExitCode == 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<InventoryItem>(_model.Item.Id);
            }
        }
    }
}
