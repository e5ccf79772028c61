/*
 * Lets the user pick a customer for a transaction. Choosing writes the selected customer's id into
 * the transaction and navigates back. New Customer opens a blank customer page and leaves the
 * transaction unchanged.
 */
using System.Windows.Input;
using Inventory.UI;
using Inventory.Common.TransactionInformation;
using Inventory.Common.CustomerInformation;
using KSMVVM.WPF;

namespace Inventory.Program.ViewModel
{
    public sealed class SelectCustomerViewModel : NavigatableViewModelBase
    {
        private Customer _selectedCustomer;

        public SelectCustomerViewModel(IAppNavigationService nav, Transaction transaction)
            : base(nav)
        {
            Transaction = transaction;
            ChooseSelectedCustomer = new BasicCommand(DoChooseSelectedCustomer, ChooseSelectedCustomerCanExecute);
            NewCustomer = new BasicCommand(DoNewCustomer);
            Cancel = new BasicCommand(() => Nav.GoBack());
        }

        public Transaction Transaction { get; private set; }

        public CustomerSearcher CustomerSearcher { get; private set; }

        public ICommand ChooseSelectedCustomer { get; private set; }

        public ICommand NewCustomer { get; private set; }

        public ICommand Cancel { get; private set; }

        public Customer SelectedCustomer
        {
            get
            {
                return _selectedCustomer;
            }
            set
            {
                if (_selectedCustomer != value)
                {
                    _selectedCustomer = value;
                    OnPropertyChanged(nameof(SelectedCustomer));
                }
            }
        }

        private void DoChooseSelectedCustomer()
        {
            // Checked again here because a command can run without its CanExecute being consulted
            // first; with no selection, nothing changes and no navigation happens.
            if (SelectedCustomer == null)
            {
                return;
            }

            // The transaction passed in is changed in place and is not saved here.
            Transaction.CustomerId = SelectedCustomer.Id;
            Nav.GoBack();
        }

        private bool ChooseSelectedCustomerCanExecute()
        {
            return SelectedCustomer != null;
        }

        private void DoNewCustomer()
        {
            // This view model does not link the new page back to the transaction, so a customer
            // created there is not assigned here.
            Nav.Navigate<SingleCustomerPage>(() => new SingleCustomerPage());
        }
    }
}
