/*
 * Adds lazy paging and an existence check to transaction persistence; the existence check counts
 * hidden transactions too.
 */
using Inventory.Common.TransactionInformation;
using System.Collections.Generic;

namespace Inventory.Program.Extensions
{
    public static class ITransactionPersistenceExtensions
    {
        public static IEnumerable<IEnumerable<TransactionSummary>> GetEnumerableForPages(this ITransactionPersistence persistence, TransactionSearchOptions options)
        {
            // The page total is read once, when enumeration starts; pages are numbered from 0, so
            // a total of 3 yields pages 0, 1 and 2.
            long totalNumberOfPages = persistence.GetNumberOfPages(options);
            long pageNumber = 0;
            while (pageNumber < totalNumberOfPages)
            {
                // Each page is fetched only when the caller reaches it.
                yield return persistence.GetSummaries(options, pageNumber);
                pageNumber += 1;
            }
        }

        public static bool HasTransactions(this ITransactionPersistence persistence)
        {
            TransactionSearchOptions options = new TransactionSearchOptions()
            {
                ShowHidden = true,
                ItemsPerPage = 100
            };

            return persistence.GetCount(options) > 0;
        }
    }
}
