/*
 * Lets the user choose a customer for an order or payment, through a view model that holds the
 * transaction. On load, a saved transaction whose database copy is newer makes the page replace
 * itself with an error page. Otherwise the page hooks navigation and application exit, so that
 * leaving forward or exiting normally deletes the transaction's work-in-progress record. The
 * unload handler removes both hooks.
 */
using Inventory.Common.TransactionInformation;
using Inventory.Program.Controls;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Inventory.Program
{
    public partial class SelectCustomerPage : BasePage
    {
        private SelectCustomerViewModel _model;

        public SelectCustomerPage(Transaction transaction)
        {
            InitializeComponent();

            _model = new SelectCustomerViewModel(new PageNavigationService(this), transaction);
            DataContext = _model;
        }

        /// <summary>
        /// A hit from an exact-number search selects that customer in the list directly.
        /// </summary>
        private void CustomersControl_ExactNumberSearchSuccessful(object sender, CustomerSearchEventArgs e)
        {
            CustomersControl.SelectedCustomer = e.Customer;
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // A zero Id skips the staleness check and goes straight to hooking the events.
            if (_model.Transaction.Id != default(long))
            {
                DateTime lastModifiedOnDatabase;
                try
                {
                    // A missing timestamp on either side counts as DateTime.MinValue, and an
                    // ArgumentException from this lookup leads to the same error page as stale
                    // data.
                    lastModifiedOnDatabase = PersistenceContainer.Transaction.GetTransactionLastModified(_model.Transaction.Id).GetValueOrDefault(DateTime.MinValue);
                }
                catch (ArgumentException)
                {
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }

                // Example: a local null (MinValue) against any real stored time is stale. If both
                // are null, MinValue < MinValue is false, so the page loads.
                if (_model.Transaction.LastModified.GetValueOrDefault(DateTime.MinValue) < lastModifiedOnDatabase)
                {
                    // The flag is cleared before the replacement because the stale local copy is
                    // not kept.
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            // These handlers are reached only when the check passes, so an expired page never gets
            // them.
            NavigationService.Navigating += NavigationService_Navigating;
            Application.Current.Exit += Current_Exit;
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            // NavigationService can be null once the page is detached, so it is checked before
            // unhooking.
            if (NavigationService != null)
            {
                NavigationService.Navigating -= NavigationService_Navigating;
            }
            Application.Current.Exit -= Current_Exit;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The handler removes itself first, so it runs at most once per load.
            NavigationService.Navigating -= NavigationService_Navigating;

            // There's nothing to do if we are going back
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            // If the transaction is an order or a payment, delete its work in progress.
            if (_model.Transaction.Id != default(long) && _model.Transaction is Order)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>(_model.Transaction.Id);
            }
            else if (_model.Transaction.Id != default(long) && _model.Transaction is Payment)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(_model.Transaction.Id);
            }
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            // Only a normal exit with code 0 clears the record; any nonzero exit code keeps the
            // work in progress.
            if (_model.Transaction.Id != default(long) && e.ApplicationExitCode == 0)
            {
                if (_model.Transaction is Order)
                {
                    PersistenceContainer.WorkInProgressPersistence.Delete<Order>(_model.Transaction.Id);
                }
                else if (_model.Transaction is Payment)
                {
                    PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(_model.Transaction.Id);
                }
            }
        }
    }
}
