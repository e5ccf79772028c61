/*
 * Holds the program's process-wide persistence objects and builds them from files under one
 * per-user application data folder. LoadForSingleUser must run before any property or searcher
 * factory is used. It first migrates the database and options files. It then creates the
 * inventory, options, work-in-progress and update objects at once, and the customer and
 * transaction stores lazily. The searcher factories hand the shared stores and options to each new
 * searcher, and NewSearcher picks one of them from the search options type.
 */
using System;
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Common.Update;
using Inventory.Persistence.SingleUser;
using Inventory.Program.Resources;

namespace Inventory.Program
{
    public static class PersistenceContainer
    {
        /// <summary>
        /// These Lazy wrappers put off creating the customer and transaction stores until first
        /// read. Until LoadForSingleUser runs they are null, so reading Customer or Transaction
        /// before then throws NullReferenceException.
        /// </summary>
        private static Lazy<ICustomerPersistence> _customerPersistence;
        private static Lazy<ITransactionPersistence> _transactionPersistence;

        public static void LoadForSingleUser()
        {
            // Runs first, so every store below is built only after the database and options files
            // have been migrated.
            MigrationRunner.Run(GetFullPath("db.db"), GetFullPath("options.xml"));

            Inventory = new InventoryPersistence(GetFullPath("db.db"));
            Options = new OptionsPersistence(GetFullPath("options.xml"));
            _customerPersistence = new Lazy<ICustomerPersistence>(() => new CustomerPersistence(GetFullPath("db.db")));
            // The factory reads Customer, so the first use of Transaction also forces the customer
            // store to be created.
            _transactionPersistence = new Lazy<ITransactionPersistence>(() => new TransactionPersistence(GetFullPath("db.db"), GetFullPath("invoices"), Customer, Options, Inventory));
            WorkInProgressPersistence = new WorkInProgressPersistence(GetFullPath("wip"));
            // Needs Options to be assigned above, because it reads the primary program options
            // while it is being constructed.
            UpdateNotifier = new UpdateNotifier(new Uri("http://api.updates.example/inventory/version"), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, Options.GetPrimaryProgramOptions());
            // Saved options reach the update check at once, so proxy settings need no restart.
            Options.OptionsPersistenceChanged += (sender, e) => UpdateNotifier.RefreshProgramOptions(e.NewData);
        }

        public static IOptionsPersistence Options { get; private set; }
        public static ICustomerPersistence Customer => _customerPersistence.Value;
        public static IInventoryPersistence Inventory { get; private set; }
        public static ITransactionPersistence Transaction => _transactionPersistence.Value;
        public static UpdateNotifier UpdateNotifier { get; private set; }
        public static IWorkInProgressPersistence WorkInProgressPersistence { get; private set; }

        public static InventorySearcher NewInventorySearcher()
        {
            return new InventorySearcher(Inventory, Options);
        }

        public static TransactionSearcher NewTransactionSearcher()
        {
            return new TransactionSearcher(Transaction, Options);
        }

        public static TransactionSearcher NewTransactionSearcher(long customerId)
        {
            return new TransactionSearcher(Transaction, Options, customerId);
        }

        public static CustomerSearcher NewCustomerSearcher()
        {
            return new CustomerSearcher(Customer, Options);
        }

        /// <summary>
        /// Maps a search options type to its searcher. Because of the as casts, a known options
        /// type paired with a TSearchItem the searcher does not implement yields null. Any other
        /// options type throws NotSupportedException. Transaction searches made here use the
        /// overload with no customer filter.
        /// </summary>
        public static IPaginatedSearcher<TSearchOptions, TSearchItem> NewSearcher<TSearchOptions, TSearchItem>()
        {
            if (typeof(TSearchOptions) == typeof(CustomerSearchOptions))
            {
                return NewCustomerSearcher() as IPaginatedSearcher<TSearchOptions, TSearchItem>;
            }
            else if (typeof(TSearchOptions) == typeof(ItemSearchOptions))
            {
                return NewInventorySearcher() as IPaginatedSearcher<TSearchOptions, TSearchItem>;
            }
            else if (typeof(TSearchOptions) == typeof(TransactionSearchOptions))
            {
                return NewTransactionSearcher() as IPaginatedSearcher<TSearchOptions, TSearchItem>;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        private static string GetFullPath(string fileName)
        {
            // Every path is ApplicationData, then the company name and program name resource
            // strings, then the given name; db.db, options.xml, invoices and wip all share that
            // one folder.
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), InterfaceResources.CompanyName, InterfaceResources.ProgramName, fileName);
        }
    }
}
