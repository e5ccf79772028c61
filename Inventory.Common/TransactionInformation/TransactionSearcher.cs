/*
 * Connects transaction persistence to the shared searcher base. Each constructor starts a search
 * from the primary program options: one covers all transactions and the other a single customer's.
 * The page count and the current page are read from persistence on every access and are not
 * cached.
 */
using System.Collections.Generic;

namespace Inventory.Common.TransactionInformation
{
    public sealed class TransactionSearcher : BaseSearcher<TransactionSearchOptions, TransactionSummary>
    {
        private ITransactionPersistence _transactionPersistence;

        public TransactionSearcher(ITransactionPersistence transactionPersistence, IOptionsPersistence optionsPersistence)
            : base(optionsPersistence)
        {
            _transactionPersistence = transactionPersistence;
            var options = base.OptionsPersistence.GetPrimaryProgramOptions();
            NewSearch(TransactionSearchOptions.DefaultFrom(options));
        }

        public TransactionSearcher(ITransactionPersistence transactionPersistence, IOptionsPersistence optionsPersistence,
            long customerId) : base(optionsPersistence)
        {
            _transactionPersistence = transactionPersistence;
            var options = base.OptionsPersistence.GetPrimaryProgramOptions();
            NewSearch(TransactionSearchOptions.CustomerDefaultFrom(options, customerId));
        }

        public ITransactionPersistence TransactionPersistence { get { return _transactionPersistence; } }

        protected override long TotalNumberOfPages(TransactionSearchOptions options)
        {
            return _transactionPersistence.GetNumberOfPages(options);
        }


        /// <summary>
        /// Every read runs a query with the current options and page number, so repeated reads can
        /// return different results.
        /// </summary>
        public override ICollection<TransactionSummary> CurrentPageBase
        {
            get { return _transactionPersistence.GetSummaries(CurrentOptions, CurrentPageNumber); }
        }
    }
}
