using Inventory.Common;
using Inventory.Common.Extensions;
using Inventory.Common.InventoryInformation;
using KSMVVM.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.Controls.ViewModel
{
    /// <summary>
    /// This is the view model for the inventory search control.
    /// </summary>
    public sealed class InventoryControlViewModel : SearchControlViewModelBase<ItemSearchOptions, InventoryItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InventoryControlViewModel()
        {
            // After a search with text, a single result on a single page whose Number equals the
            // text exactly (case-sensitive) raises ExactNumberSearchSuccessful.
            SearchItems = new BasicCommand(() =>
            {
                Searcher.NewSearch(SearchOptions);
                UpdateSearchProperties();
                if (!string.IsNullOrWhiteSpace(SearchOptions.SearchText))
                {
                    if (Searcher.CurrentPage.Count == 1)
                    {
                        if (Searcher.CurrentTotalNumberOfPages == 1)
                        {
                            if (Searcher.CurrentPage.First().Number == SearchOptions.SearchText)
                            {
                                //trigger exact number event
                                OnExactNumberSearchSuccessful(Searcher.CurrentPage.First());
                            }
                        }
                    }
                }
            });

            ClearSearch = new BasicCommand(() =>
            {
                // Clearing starts a fresh search from program defaults, then copies the searcher's
                // options back so the UI shows them.
                Searcher.NewSearch(ItemSearchOptions.DefaultFrom(PersistenceContainer.Options.GetPrimaryProgramOptions()));
                UpdateSearchProperties();
                SearchOptions = Searcher.CurrentOptions;
            });

            UpdateSearchProperties();
            // Options are read from the searcher so the UI starts in step with the search it
            // shows.
            SearchOptions = Searcher.CurrentOptions;

            var sortByItemList = new List<Object>() {new { Display = typeof(InventoryItem).DisplayNameFor("Name"), Value = InventorySortBy.Name},
                                                    new { Display = typeof(InventoryItem).DisplayNameFor("Number"), Value = InventorySortBy.Number}};

            // The quantity sort choice is offered only when quantities are tracked, read once at
            // construction.
            if (PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities)
            {
                sortByItemList.Add(new { Display = typeof(InventoryItem).DisplayNameFor("InventoryQuantity"), Value = InventorySortBy.InventoryQuantity });
            }

            _sortByItems = sortByItemList;

            _includeSettingItems = new List<Object>() { new { Display = Resources.InterfaceResources.InventoryControl_Include_Normal, Value = InventoryIncludeSetting.Normal },
                                                        new { Display = Resources.InterfaceResources.InventoryControl_Include_All, Value = InventoryIncludeSetting.All },
                                                        new { Display = Resources.InterfaceResources.InventoryControl_Include_RestockOnly, Value = InventoryIncludeSetting.OnlyRestock}};
        }

        /// <summary>
        /// Triggers whenever an item search returns a single result that is equal to the provided item number.
        /// </summary>
        public event EventHandler<ItemSearchEventArgs> ExactNumberSearchSuccessful;

        /// <summary>
        /// This is the command to execute when the user searches items.
        /// </summary>
        public ICommand SearchItems { get; private set; }

        /// <summary>
        /// This command clears the search terms of the current item search.
        /// </summary>
        public ICommand ClearSearch { get; private set; }

        private InventoryItem _selectedItem;

        /// <summary>
        /// Whatever item that is selected by this control is stored in this property.
        /// </summary>
        public InventoryItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        private Visibility _noResultsVisibility;

        /// <summary>
        /// This property is used by the client UI to show a "no results" message.
        /// It is also responsible for affecting the visibility of the InventoryItemGridVisibility
        /// property. When no search results are found, it should be set to Visible. Otherwise
        /// it should be set to collapsed.
        /// </summary>
        public override Visibility NoSearchResultsLabelVisibility
        {
            get { return _noResultsVisibility; }
            set
            {
                // Raises InventoryItemGridVisibility too, as it is derived from this field.
                if (_noResultsVisibility != value)
                {
                    _noResultsVisibility = value;
                    OnPropertyChanged("NoSearchResultsLabelVisibility");
                    OnPropertyChanged("InventoryItemGridVisibility");
                }
            }
        }

        /// <summary>
        /// Visibility of the inventory item grid. This is used by client UI to determine
        /// whether or not to show the inventory grid. Implementation notes: this relies
        /// on NoSearchResultsLabelVisibility.
        /// </summary>
        public Visibility InventoryItemGridVisibility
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
        /// This property controls whether or not the ui should display quantity fields.
        /// </summary>
        public Visibility QuantityFieldsVisibility
        {
            get
            {
                // Re-read from options on every get, but no change notice is raised if the option
                // changes.
                return (PersistenceContainer.Options.GetPrimaryProgramOptions().TrackInventoryQuantities) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These are the sort by settings. The are packaged as Enums. Enums don't play nice with WPF, so
        /// they are packaged as Key-Value pairs. The value is what should be adjusted on the item search options.
        /// </summary>
        public System.Collections.IEnumerable SortByItems { get { return _sortByItems; } }
        private System.Collections.IEnumerable _sortByItems;

        /// <summary>
        /// The display path for the sort by combo box.
        /// </summary>
        public string SortByDisplayMemberPath { get { return "Display"; } }

        /// <summary>
        /// The selected value path for the sort by combo box.
        /// </summary>
        public string SortBySelectedValuePath { get { return "Value"; } }

        /// <summary>
        /// These are the settings for wether or not certain items should appear in a search.
        /// Enums don't play nice with WPF, so they are packaged as Key-Value pairs.
        /// The value is what should be adjusted on the item search options.
        /// </summary>
        public System.Collections.IEnumerable IncludeSettingItems { get { return _includeSettingItems; } }
        private System.Collections.IEnumerable _includeSettingItems;

        /// <summary>
        /// The display path for the item include setting combo box.
        /// </summary>
        public string IncludeSettingDisplayMemberPath { get { return "Display"; } }

        /// <summary>
        /// The selected value path for the item include setting combo box.
        /// </summary>
        public string IncludeSettingSelectedValuePath { get { return "Value"; } }

        /// <summary>
        /// If called, this will push the view model into restock mode.
        /// </summary>
        public void EnableRestockMode()
        {
            // SearchOptions follows, so the bound options show the restock search the searcher runs.
            Searcher.NewSearch(ItemSearchOptions.RestockDefaultFrom(PersistenceContainer.Options.GetPrimaryProgramOptions()));
            UpdateSearchProperties();
            SearchOptions = Searcher.CurrentOptions;
        }

        private void OnExactNumberSearchSuccessful(InventoryItem item)
        {
            // Reads the handler once so an unsubscribe on another thread cannot null it between
            // check and call.
            var handler = System.Threading.Volatile.Read(ref ExactNumberSearchSuccessful);
            if (null != handler)
            {
                var args = new ItemSearchEventArgs(item);
                handler(this, args);
            }
        }
    }
}
