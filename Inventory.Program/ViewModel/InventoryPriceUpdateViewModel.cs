/*
 * Loads every inventory item into an editable, filterable list for changing prices and saves them
 * all together. The constructor reads all items sorted by name, wraps each in a PriceItem that
 * remembers its starting cost and price, and attaches a filter to the default collection view. The
 * filter reads the text stored through FilterText but only takes effect when DoFilter or
 * ClearFilter refreshes the view. Finish is allowed only while the page reports itself valid.
 */
using Inventory.Common.InventoryInformation;
using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using KSMVVM.WPF;
using Inventory.Program.Resources;
using System;
using System.ComponentModel;

namespace Inventory.Program.ViewModel {
    public sealed class InventoryPriceUpdateViewModel : NavigatableViewModelBase {

        /// <summary>
        /// Pairs an item, whose values the page edits in place, with the cost and unit price it had
        /// when loaded; a null item is rejected.
        /// </summary>
        public sealed class PriceItem : ViewModelBase {
            public PriceItem(InventoryItem item) {
                if (item == null) { throw new ArgumentNullException("item"); }
                this.Item = item;
                this.OriginalCost = item.Cost;
                this.OriginalPrice = item.UnitPrice;
            }

            public InventoryItem Item { get; private set; }
            public decimal OriginalPrice { get; private set; }
            public decimal? OriginalCost { get; private set; }

        }


        /// <summary>
        /// Loads every item for editing; the page reports both the notices and its own validity.
        /// </summary>
        public InventoryPriceUpdateViewModel(IAppNavigationService nav, INotifier notifier, IValidatablePage view)
            : base(nav) {
            Notifier = notifier;
            View = view;

            var options = new ItemSearchOptions { SearchText = string.Empty, ItemsPerPage = 100, Include = InventoryIncludeSetting.All, SortBy = InventorySortBy.Name };
            // ToList reads all pages at once, so the view and Finish work over the same fixed set
            // of wrappers.
            InventoryItems = PersistenceContainer.Inventory.GetEnumerableForPages(options)
                .SelectMany(page => page).Select(item => new PriceItem(item)).ToList();
            InventoryView = System.Windows.Data.CollectionViewSource.GetDefaultView(InventoryItems);
            InventoryView.Filter = OnFilter;

            Finish = new BasicCommand(DoFinish, CanFinish);
            Cancel = new BasicCommand(() => this.Nav.GoBack());
            DoFilter = new BasicCommand(RefreshFilter);
            ClearFilter = new BasicCommand(ResetFilter);
        }

        public INotifier Notifier { get; private set; }
        public IValidatablePage View { get; private set; }

        private string _filterText;
        public string FilterText {
            get {
                return _filterText;
            }
            set {
                // Because the comparison is ordinal, a change of case alone counts as a change;
                // setting the text does not refresh the view.
                if (!String.Equals(_filterText, value, StringComparison.Ordinal)) {
                    _filterText = value;
                    this.OnPropertyChanged("FilterText");
                }
            }
        }

        public IEnumerable<PriceItem> InventoryItems { get; private set; }

        public ICollectionView InventoryView { get; private set; }
        public ICommand Finish { get; private set; }
        public ICommand Cancel { get; private set; }
        public ICommand DoFilter { get; private set; }
        public ICommand ClearFilter { get; private set; }

        private void DoFinish() {
            //do work in batch mode
            using (var batch = PersistenceContainer.Inventory.BatchMode()) {
                // Every loaded item is saved, whether or not its values changed, inside one batch
                // that ends when the using block disposes it.
                foreach (var item in InventoryItems) {
                    batch.Save(item.Item);
                }
            }

            Notifier.Notify(ViewModelResources.InventoryPriceUpdate_Finished);
            this.Nav.GoBack();
        }

        /// <summary>
        /// Matching ignores case by upper-casing both sides. Example: the filter "tab" becomes
        /// "TAB" and matches an item named "Table" because "TABLE" contains it; an empty filter
        /// matches every item.
        /// </summary>
        private bool OnFilter(object obj) {
            //there can be null objects in the collection being filtered
            var testItem = (obj as PriceItem)?.Item;
            if (testItem == null) { return false; }
            if (String.IsNullOrEmpty(_filterText)) { return true; }

            //leaving the sub-statements in the () to avoid + and || confusion as per compiler warning
            var searchText = _filterText.ToUpperInvariant();
            // An item without a number or description is matched on what it has.
            return ((testItem.Name ?? String.Empty).ToUpperInvariant().Contains(searchText))
                || ((testItem.Number ?? String.Empty).ToUpperInvariant().Contains(searchText))
                || ((testItem.Description ?? String.Empty).ToUpperInvariant().Contains(searchText));
        }

        private bool CanFinish() {
            return View.IsPageValid;
        }

        private void RefreshFilter() {
            InventoryView.Refresh();
        }

        /// <summary>
        /// Clearing the text alone would not change the rows shown, so the view is refreshed right
        /// after.
        /// </summary>
        private void ResetFilter() {
            FilterText = String.Empty;
            InventoryView.Refresh();
        }
    }
}
