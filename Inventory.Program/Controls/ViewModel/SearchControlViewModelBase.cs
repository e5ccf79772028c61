using Inventory.Common;
using KSMVVM.WPF;
using KSMVVM.WPF.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.Controls.ViewModel
{
    /// <summary>
    /// This is the view model base class for the Inventory and Customer search controls.
    /// </summary>
    /// <typeparam name="TSearchOptions">The search options type for the search control.</typeparam>
    /// <typeparam name="TSearchItem">The searach result type for the search control.</typeparam>
    public abstract class SearchControlViewModelBase<TSearchOptions, TSearchItem> : ViewModelBase
    {
        /// <summary>
        /// This property is used by the client UI to show a "no results" message.
        /// It is also responsible for affecting the visibility of the results grid
        /// property. When no search results are found, it should be set to Visible. Otherwise
        /// it should be set to collapsed.
        /// </summary>
        public abstract Visibility NoSearchResultsLabelVisibility { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SearchControlViewModelBase()
        {
            // The searcher must exist before any page command or UpdateSearchProperties runs, as
            // both dereference it.
            Searcher = PersistenceContainer.NewSearcher<TSearchOptions, TSearchItem>();
            NextPage = new BasicCommand(() =>
            {
                Searcher.GoToNextPage();
                UpdateSearchProperties();
            }, () => Searcher.HasNextPage);
            PreviousPage = new BasicCommand(() =>
            {
                Searcher.GoToPreviousPage();
                UpdateSearchProperties();
            }, () => Searcher.HasPreviousPage);
        }

        /// <summary>
        /// This command is used by the user interface to go the the previous page of search results.
        /// </summary>
        public ICommand PreviousPage { get; protected set; }

        /// <summary>
        /// This command is used by the user interface to go to the next page of search results.
        /// </summary>
        public ICommand NextPage { get; protected set; }
        
        private TSearchOptions _searchOptions;

        /// <summary>
        /// This property is fired off whenever the client or user interface
        /// wants to execute a new search or modify the criteria of an existing
        /// one. It's doesn't need to be set within the initial constructor because
        /// the view model will set it. Rely on the Searcher's options whenever possible.
        /// </summary>
        public virtual TSearchOptions SearchOptions
        {
            get { return _searchOptions; }
            set
            {
                // Object.Equals avoids a null dereference and works for any TSearchOptions, with
                // no constraint on the type.
                if (!Object.Equals(_searchOptions, value))
                {
                    _searchOptions = value;
                    OnPropertyChanged("SearchOptions");
                }
            }
        }

        private IPaginatedSearcher<TSearchOptions, TSearchItem> _searcher;

        /// <summary>
        /// This is the searcher that is used by the control. Generally, a new
        /// searcher will never be assigned to it. Rely on the search options, and
        /// how they are assigned to the current search engine instead.
        /// </summary>
        public IPaginatedSearcher<TSearchOptions, TSearchItem> Searcher
        {
            get { return _searcher; }
            set
            {
                if (_searcher != value)
                {
                    _searcher = value;
                    OnPropertyChanged("Searcher");
                    // A new searcher refreshes page text, buttons and the no-results label at
                    // once.
                    UpdateSearchProperties();
                }
            }
        }

        private Visibility _prevVisibility;
        /// <summary>
        /// This property determines if the previous page button should be shown on
        /// the user interface.
        /// </summary>
        public Visibility PreviousPageVisibility
        {
            get { return _prevVisibility; }
            set
            {
                if (_prevVisibility != value)
                {
                    _prevVisibility = value;
                    OnPropertyChanged("PreviousPageVisibility");
                }
            }
        }

        private Visibility _nextVisibility;
        /// <summary>
        /// This property determines if the next page button should be shown on
        /// the user interface.
        /// </summary>
        public Visibility NextPageVisibility
        {
            get { return _nextVisibility; }
            set
            {
                if (_nextVisibility != value)
                {
                    _nextVisibility = value;
                    OnPropertyChanged("NextPageVisibility");
                }
            }
        }

        private String _pageIndicatorText;
        /// <summary>
        /// This powers a label on the user interface that indicates which page of search results
        /// the user is currently looking at when using pagination.
        /// </summary>
        public String PageIndicatorText
        {
            get { return _pageIndicatorText; }
            set
            {
                if (_pageIndicatorText != value)
                {
                    _pageIndicatorText = value;
                    OnPropertyChanged("PageIndicatorText");
                }
            }
        }

        /// <summary>
        /// This method should be called after each search, whether or not the search was successful.
        /// Otherwise, certain bound properties to the user control won't be updated properly.
        /// </summary>
        public void UpdateSearchProperties()
        {
            //used to show what page the user is on
            long currentPageNumber = Searcher.CurrentPageNumber + 1;
            long totalPageCount = Searcher.CurrentTotalNumberOfPages;
            //always show at least one page
            if (totalPageCount == 0)
            {
                // An empty result has zero pages but shows "1 of 1" rather than "1 of 0".
                totalPageCount = 1;
            }
            PageIndicatorText = String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.InterfaceResources.Common_PageIndicatorFormat, currentPageNumber, totalPageCount);
            //visiblity bound properties for previous and next page buttons
            if (Searcher.HasPreviousPage)
            {
                PreviousPageVisibility = Visibility.Visible;
            }
            else
            {
                // Hidden, not Collapsed, so the paging layout keeps its spacing when a button is
                // absent.
                PreviousPageVisibility = Visibility.Hidden;
            }
            if (Searcher.HasNextPage)
            {
                NextPageVisibility = Visibility.Visible;
            }
            else
            {
                NextPageVisibility = Visibility.Hidden;
            }
            //check for data context bound visiblity - there are no search results
            if (Searcher.CurrentPage.Count == 0)
            {
                NoSearchResultsLabelVisibility = Visibility.Visible;
            }
            else
            {
                NoSearchResultsLabelVisibility = Visibility.Collapsed;
            }
        }
    }
}
