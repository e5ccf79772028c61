/*
 * Confirms and deletes one order or payment. The prompt depends on whether the transaction is an
 * Order. Delete removes the work-in-progress entry and then the stored transaction, shows a
 * confirmation and steps back two pages.
 */
using Inventory.Common.TransactionInformation;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;
using System;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class DeleteTransactionViewModel : NavigatableViewModelBase
    {
        public DeleteTransactionViewModel(IAppNavigationService nav, Transaction transaction)
            : base(nav)
        {
            Transaction = transaction;
            DeletePromptText = transaction is Order
                ? ViewModelResources.DeleteTransaction_OrderPrompt
                : ViewModelResources.DeleteTransaction_PaymentPrompt;
            Delete = new BasicCommand(DoDelete);
            Cancel = new BasicCommand(() => Nav.GoBack());
        }

        #region Public Properties

        public Transaction Transaction { get; private set; }

        public ICommand Delete { get; private set; }

        public ICommand Cancel { get; private set; }

        public String DeletePromptText { get; private set; }

        #endregion Public Properties

        private void DoDelete()
        {
            // Each branch clears any work-in-progress copy under the same id first, then deletes
            // the stored order or payment.
            if (Transaction is Common.TransactionInformation.Order)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>(Transaction.Id);
                PersistenceContainer.Transaction.DeleteOrder(Transaction.Id);
            }
            else if (Transaction is Payment)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(Transaction.Id);
                PersistenceContainer.Transaction.DeletePayment(Transaction.Id);
            }
            // A transaction that is neither an Order nor a Payment skips both branches but still
            // gets this message and both GoBack calls.
            MessageBox.Show(ViewModelResources.DeleteTransaction_DeletedTransaction);
            //Go to the Transactions page by going back twice
            Nav.GoBack();
            Nav.GoBack();
        }
    }
}
