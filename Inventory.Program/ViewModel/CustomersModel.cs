/*
 * Backs a customer list page by holding the customer the view has selected and offering four
 * commands that navigate through the shared navigation service. New customer opens an empty
 * single-customer page, edit opens that page for the selected customer's Id, transactions opens a
 * transactions page for the selected customer, and back returns to the previous page. Edit and
 * transactions can run only while a customer is selected.
 */
using Inventory.Common.CustomerInformation;
using Inventory.UI;
using KSMVVM.WPF;
using KSMVVM.WPF.ViewModel;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class CustomersModel : NavigatableViewModelBase
    {
        private Customer _selectedCustomer;

        public CustomersModel(IAppNavigationService nav)
            : base(nav)
        {
            NewCustomer = new BasicCommand(NewCustomerAction);
            // These two commands take a CanExecute predicate, so they are enabled only while
            // SelectedCustomer is not null.
            EditSelectedCustomer = new BasicCommand(EditSelectedCustomerAction, CanEditSelectedCustomer);
            ShowSelectedCustomerTransactions = new BasicCommand(ShowSelectedCustomerTransactionsAction, CanShowSelectedCustomerTransactions);
            GoBack = new BasicCommand(() => Nav.GoBack());
        }

        public ICommand NewCustomer { get; private set; }
        public ICommand EditSelectedCustomer { get; private set; }
        public ICommand ShowSelectedCustomerTransactions { get; private set; }
        public ICommand GoBack { get; private set; }

        public Customer SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                // Assigning the same customer again raises no change notice.
                if (_selectedCustomer != value)
                {
                    _selectedCustomer = value;
                    OnPropertyChanged("SelectedCustomer");
                }
            }
        }

        #region Command Handlers
        private void NewCustomerAction()
        {
            // The page is built by a factory lambda that the navigation service invokes.
            Nav.Navigate<SingleCustomerPage>(
                () => new SingleCustomerPage()
            );
        }

        private void EditSelectedCustomerAction()
        {
            // The handler checks for null again because Execute can be called without CanExecute
            // having been checked first.
            if (SelectedCustomer == null)
            {
                return;
            }

            Nav.Navigate<SingleCustomerPage>(
                () => new SingleCustomerPage(SelectedCustomer.Id)
            );
        }
        private bool CanEditSelectedCustomer()
        {
            return SelectedCustomer != null;
        }

        private void ShowSelectedCustomerTransactionsAction()
        {
            if (SelectedCustomer == null)
            {
                return;
            }

            // The whole Customer object is passed, not just its Id as in the edit action.
            Nav.Navigate<TransactionsPage>(
                () => new TransactionsPage(SelectedCustomer)
            );
        }
        private bool CanShowSelectedCustomerTransactions()
        {
            return SelectedCustomer != null;
        }
        #endregion Command Handlers
    }
}
