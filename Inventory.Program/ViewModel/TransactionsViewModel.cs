/*
 * Backs the transactions list. It tracks the selected summary and offers commands that open the
 * selected order or payment for editing, open a print preview for orders, and go to the customers
 * page. Setting SelectedSummary also raises a change notice for the view button caption, whose
 * text depends on the type of the selection.
 */
using KSMVVM.WPF;
using System.Windows;
using Inventory.Common.TransactionInformation;
using Inventory.Program.Resources;

namespace Inventory.Program.ViewModel
{
    public sealed class TransactionsViewModel : Inventory.UI.NavigatableViewModelBase
    {
        private Visibility _customerLinkVisibility;
        private TransactionSummary _selectedSummary;

        /// <summary>
        /// Instantiates a new view model.
        /// </summary>
        public TransactionsViewModel(IAppNavigationService nav)
            :base(nav)
        {
            CustomerLinkVisibility = Visibility.Visible;

            // The can-execute check only tests for a selection; a selected summary whose type is
            // neither Order nor Payment leaves the command doing nothing.
            ViewSelectedTransaction = new BasicCommand(() =>
                {
                    // Guarded again because Execute can be called without CanExecute having been
                    // checked first.
                    if (SelectedSummary == null)
                        return;

                    if (SelectedSummary.TransactionType == TransactionType.Order)
                    {
                        // The page is given only the summary's id.
                        Nav.Navigate<SingleOrderPage>(() => new SingleOrderPage(SelectedSummary.Id));
                    }
                    else if (SelectedSummary.TransactionType == TransactionType.Payment)
                    {
                        Nav.Navigate<SinglePaymentPage>(() => new SinglePaymentPage(SelectedSummary.Id));
                    }
                }, () => SelectedSummary != null);

            // Printing is open to orders only; CanPrint and DoPrint test the same conditions.
            PrintSelectedTransaction = new BasicCommand(DoPrint, CanPrint);

            // Goes to the customers page whatever is selected; no can-execute check is given.
            GoToCustomerPage = new BasicCommand(() =>
                {
                    Nav.Navigate<CustomersPage>(() => new CustomersPage());
                });
        }

        /// <summary>
        /// Gets a command that navigates to a view of the selected transaction.
        /// </summary>
        public System.Windows.Input.ICommand ViewSelectedTransaction { get; private set; }

        /// <summary>
        /// Gets a command that prints the selected transaction.
        /// </summary>
        public System.Windows.Input.ICommand PrintSelectedTransaction { get; private set; }

        /// <summary>
        /// Gets a command that navigates to the customers page.
        /// </summary>
        public System.Windows.Input.ICommand GoToCustomerPage { get; private set; }

        /// <summary>
        /// Gets the selected transaction summary.
        /// </summary>
        public Common.TransactionInformation.TransactionSummary SelectedSummary
        {
            get
            {
                return _selectedSummary;
            }
            set
            {
                // Assigning the same summary again raises no notices.
                if (_selectedSummary != value)
                {
                    _selectedSummary = value;
                    OnPropertyChanged("SelectedSummary");
                    // ViewButtonText is computed from the selection, so its binding is told here
                    // to read it again.
                    OnPropertyChanged("ViewButtonText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that controls if the customer link is enabled.
        /// </summary>
        public Visibility CustomerLinkVisibility
        {
            get { return _customerLinkVisibility; }
            set
            {
                if (_customerLinkVisibility != value)
                {
                    _customerLinkVisibility = value;
                    OnPropertyChanged("CustomerLinkVisibility");
                }
            }
        }
       
        /// <summary>
        /// Gets the text for the view details button.
        /// </summary>
        public string ViewButtonText
        {
            get
            {
                // With no selection the caption falls back to the order wording; any type other
                // than Order gets the payment wording.
                if (_selectedSummary == null || _selectedSummary.TransactionType == TransactionType.Order)
                    return InterfaceResources.TransactionsPage_EditOrder;
                else
                    return InterfaceResources.TransactionsPage_EditPayment;
            }
        }

        private void DoPrint()
        {
            // Repeats CanPrint's test, so a direct call with no order selected does nothing.
            if (SelectedSummary == null || SelectedSummary.TransactionType != TransactionType.Order)
                return;

            // The full order is loaded by id before navigating, and the preview is told that it
            // was opened from the transactions page.
            Order order = PersistenceContainer.Transaction.GetOrder(SelectedSummary.Id);

            Nav.Navigate<PrintPreviewOrderPage>(() =>
                new PrintPreviewOrderPage(order, Inventory.Program.PrintPreviewOrderPage.SourcePage.TransactionsPage));
        }

        private bool CanPrint()
        {
            if (SelectedSummary == null)
                return false;

            return SelectedSummary.TransactionType == TransactionType.Order;
        }
    }
}
