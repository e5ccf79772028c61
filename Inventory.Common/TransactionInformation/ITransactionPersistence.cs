using System.Collections.Generic;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using System;
namespace Inventory.Common.TransactionInformation
{
    /// <summary>
    /// Storage for orders, payments and payment methods; also exposes the customer, stock and
    /// option stores it works with.
    /// </summary>
    public interface ITransactionPersistence
    {
        // Changed/Deleted
        PersistenceChangedNotifier<Transaction> TransactionChangedNotifier { get; }

        /// Saving
        void Save(Order order);
        /// <summary>
        /// Orders and payments are saved separately, and both are summarised as transactions.
        /// </summary>
        void Save(Payment payment);

        void AddPaymentMethod(string paymentMethod);

        /// Retrieving
        // Retrieve from each subset of data used to define a transaction.
        Order GetOrder(long id);
        /// <summary>
        /// Orders and payments have separate ids, so each has its own get and delete.
        /// </summary>
        Payment GetPayment(long id);

        // Retrieve a many-field set that is used to summarise a transaction.
        ICollection<TransactionSummary> GetSummaries(TransactionSearchOptions options, long pageNumber);

        // Retrieving the number of pages this page will have, useful for the paging control.
        long GetNumberOfPages(TransactionSearchOptions options);
        /// <summary>
        /// Counts all matching summaries, not just one page.
        /// </summary>
        long GetCount(TransactionSearchOptions options);
        IEnumerable<IEnumerable<TransactionSummary>> GetEnumerableForPages(TransactionSearchOptions options);

        DateTime? GetTransactionLastModified(long id);
        /// <summary>
        /// Gives the summary for one transaction id, the same shape returned by paged searches.
        /// </summary>
        TransactionSummary GetSummary(long id);

        void DeleteOrder(long orderId);
        void DeletePayment(long paymentId);

        // A collection of payment methods (cash, debit, etc.)
        ICollection<string> PaymentMethods { get; }

        ICustomerPersistence CustomerPersistence { get; }
        IInventoryPersistence InventoryPersistence { get; }
        IOptionsPersistence OptionsPersistence { get; }
    }
}
