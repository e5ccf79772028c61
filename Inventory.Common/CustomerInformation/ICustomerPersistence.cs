/*
 * Declares the customer and category store: saves, reads by id, last-modified lookups, change
 * notifiers and paged searches. Paging is split across GetCount, GetNumberOfPages, GetCustomers by
 * page number and a page-by-page enumerable, all driven by the same CustomerSearchOptions.
 * BatchMode returns a disposable scope whose Parent refers back to a store.
 */
using System;
using System.Collections.Generic;
namespace Inventory.Common.CustomerInformation
{
    public interface ICustomerPersistence
    {
        // Changed/Deleted
        PersistenceChangedNotifier<Customer> CustomerChangedNotifier { get; }
        PersistenceChangedNotifier<CustomerCategory> CategoryChangedNotifier { get; }

        /// Saving
        void Save(Customer customer);
        /// <summary>
        /// Takes only the customer id and the new balance, not a whole Customer.
        /// </summary>
        void UpdateBalance(long customerId, decimal newAccountBalance);
        void Save(CustomerCategory category);

        /// Retrieving
        // Retrieve a single
        Customer GetCustomer(long id);
        CustomerSummary GetSummary(long id);
        DateTime? GetCustomerLastModified(long id);
        DateTime? GetCategoryLastModified(long id);
        CustomerCategory GetCategory(long id);

        // Retrieve multiple
        ICollection<Customer> GetCustomers(CustomerSearchOptions options, long pageNumber);
        long GetCount(CustomerSearchOptions options);
        long GetNumberOfPages(CustomerSearchOptions options);
        IEnumerable<IEnumerable<Customer>> GetEnumerableForCustomerPages(CustomerSearchOptions options);
        ICollection<CustomerCategory> AllCategories { get; }

        ICustomerBatchPersistence BatchMode();
    }
}
