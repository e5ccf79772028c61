/*
 * Queries customer persistence. One method collects every non-hidden customer whose account
 * balance is not zero by walking the result pages. The other reports whether any customer exists,
 * counting hidden ones too.
 */
using Inventory.Common.CustomerInformation;
using System.Collections.Generic;
using System.Linq;

namespace Inventory.Program.Extensions
{
    /// <summary>
    /// Contains extension methods for the ICustomerPersistence interface.
    /// </summary>
    public static class ICustomerPersistenceExtensions
    {
        /// <summary>
        /// Gets all customers with non-zero balances.
        /// </summary>
        public static ICollection<Customer> GetCustomersWithBalances(this ICustomerPersistence customerPersistence)
        {
            List<Customer> results = new List<Customer>();

            CustomerSearchOptions options = new CustomerSearchOptions()
            {
                ItemsPerPage = 20,
                ShowHidden = false
            };

            // Pages are read 20 customers at a time and filtered as they arrive, so only matching
            // customers are kept in the list.
            foreach(var page in customerPersistence.GetEnumerableForCustomerPages(options))
            {
                // Negative balances are kept too; only an exact 0m balance is left out.
                results.AddRange(page.Where(c => c.AccountBalance != 0m));
            }

            return results;
        }

        public static bool HasCustomers(this ICustomerPersistence persistence)
        {
            CustomerSearchOptions options = new CustomerSearchOptions()
            {
                ShowHidden = true,
                ItemsPerPage = 20
            };

            return persistence.GetCount(options) > 0;
        }
    }
}
