using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Program.Resources;
using KSMVVM.WPF;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.Controls.ViewModel
{
    /// <summary>
    /// The view model for the TransactionsSearchControl.
    /// </summary>
    public sealed class TransactionsSearchViewModel : SearchControlViewModelBase<TransactionSearchOptions, TransactionSummary>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TransactionsSearchViewModel()
        {
            ClearSearch = new BasicCommand(SearchDefaults);
            UpdateSearchProperties();
            SearchOptions = Searcher.CurrentOptions;
            // These subscriptions to shared persistence notifiers are never removed here, so the
            // view model lives as long as the notifiers.
            PersistenceContainer.Customer.CustomerChangedNotifier.PersistenceChanged += CustomerPersistenceChanged;
            PersistenceContainer.Transaction.TransactionChangedNotifier.PersistenceChanged += TransactionPersistenceChanged;
        }

        /// <summary>
        /// This command clears the search terms of the current item search.
        /// </summary>
        public ICommand ClearSearch { get; private set; }

        private Visibility _noResultsVisibility;

        /// <summary>
        /// This property is used by the client UI to show a "no results" message.
        /// It is also responsible for affecting the visibility of the TransactionsGridVisibility
        /// property. When no search results are found, it should be set to Visible. Otherwise
        /// it should be set to collapsed.
        /// </summary>
        public override Visibility NoSearchResultsLabelVisibility
        {
            get { return _noResultsVisibility; }
            set
            {
                if (_noResultsVisibility != value)
                {
                    _noResultsVisibility = value;
                    OnPropertyChanged("NoSearchResultsLabelVisibility");
                    OnPropertyChanged("TransactionsGridVisibility");
                }
            }
        }

        private TransactionSearchOptions _searchOptions;

        /// <summary>
        /// This is the current search options that the view model has been initialized with. The way the view
        /// model initializes itself requires that this setter default to a PrimaryProgramOptions-based default
        /// for the view model to display something in the constructor. You may override the search options set in
        /// the constructor if you wish.
        /// </summary>
        public override TransactionSearchOptions SearchOptions
        {
            get { return _searchOptions; }
            set
            {
                // The old options' handler is dropped before the swap so only the current options
                // trigger searches.
                if (_searchOptions != value)
                {
                    if (_searchOptions != null)
                    {
                        _searchOptions.PropertyChanged -= SearchOptionsChanged;
                    }
                    _searchOptions = value;
                    OnPropertyChanged("SearchOptions");
                    if (value != null)
                    {
                        // Any change to a field of the options runs a new search at once.
                        value.PropertyChanged += SearchOptionsChanged;
                    }
                }
            }
        }

        private Customer _customer;
        /// <summary>
        /// This is the customer whose invoices are being shown in this view model. The minimum that is required
        /// is the Id property to be set.
        /// </summary>
        public Customer Customer
        {
            get
            {
                if (_customer == null)
                {
                    // A fresh empty Customer is returned on each get when none is set, so its Id
                    // is 0 and edits to it are not kept.
                    return new Customer(); //User Interface doesn't like it when a customer isn't specified.
                }
                return _customer;
            }
            set
            {
                if (_customer != value)
                {
                    _customer = value;
                    OnPropertyChanged("Customer");
                    // Set from _customer, so the grid hides only while no real customer is
                    // assigned.
                    OnPropertyChanged("CustomerGridVisibility");
                    //order matters for these properties
                    Searcher = PersistenceContainer.NewTransactionSearcher(Customer.Id);
                    SearchOptions = Searcher.CurrentOptions;
                }
            }
        }

        /// <summary>
        /// Visibility of the transactions grid. This is used by client UI to determine
        /// whether or not to show the transactions grid. Implementation notes: this relies
        /// on NoSearchResultsLabelVisibility.
        /// </summary>
        public Visibility TransactionsGridVisibility
        {
            get
            {
                if (_noResultsVisibility == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visibility of the customer grid. This is used by client UI to determine
        /// whether or not to show the customer grid. Implementation notes: this relies
        /// on Customer, expecting it not to be null.
        /// </summary>
        public Visibility CustomerGridVisibility
        {
            get
            {
                if (_customer == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        #region Event Handlers
        private void DoSearch()
        {
            Searcher.NewSearch(SearchOptions);
            UpdateSearchProperties();
        }

        private void SearchOptionsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DoSearch();
        }

        private void CustomerPersistenceChanged(object sender, PersistenceChangedEventArgs<Customer> e)
        {
            // Only updates to the current customer replace it, and doing so rebuilds the searcher.
            if (!e.RepresentsUpdate) { return; }
            if (e.NewData.Id != Customer.Id) { return; }
            Customer = e.NewData;
        }

        private void TransactionPersistenceChanged(object sender, PersistenceChangedEventArgs<Transaction> e)
        {
            // Any transaction change reruns the default search, dropping the user's current
            // filters and page; the shown filters follow.
            SearchDefaults();
        }

        /// <summary>
        /// Runs the default search, for the current customer or for all, and shows its filters.
        /// </summary>
        private void SearchDefaults()
        {
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            // Id 0 is the placeholder customer from the getter, so it searches all
            // transactions, not one customer's.
            if (Customer.Id == 0)
            {
                Searcher.NewSearch(TransactionSearchOptions.DefaultFrom(options));
            }
            else
            {
                Searcher.NewSearch(TransactionSearchOptions.CustomerDefaultFrom(options, Customer.Id));
            }
            UpdateSearchProperties();
            SearchOptions = Searcher.CurrentOptions;
        }
        #endregion
    }
}
