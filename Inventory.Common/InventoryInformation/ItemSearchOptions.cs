/*
 * Holds the settings for an item search (what to include, search text, page size and sort order)
 * as a value-like object compared field by field. GetHashCode folds in the same four fields. Two
 * factories build starting settings from program options that differ only in the Include filter.
 */
namespace Inventory.Common.InventoryInformation {
    using System;

    public sealed class ItemSearchOptions : IEquatable<ItemSearchOptions> {
        string _searchText;
        long _itemsPerPage;
        InventorySortBy _sortBy;

        public InventoryIncludeSetting Include { get; set; }

        public string SearchText {
            get { return _searchText; }
            set { _searchText = value; }
        }

        public long ItemsPerPage {
            get { return _itemsPerPage; }
            set { _itemsPerPage = value; }
        }

        public InventorySortBy SortBy {
            get { return _sortBy; }
            set { _sortBy = value; }
        }

        public override bool Equals(object obj) {
            return Equals(obj as ItemSearchOptions);
        }

        public bool Equals(ItemSearchOptions other) {
            if (other == null)
                return false;

            return Include == other.Include
                && string.Equals(SearchText, other.SearchText)
                && ItemsPerPage == other.ItemsPerPage
                && SortBy == other.SortBy;
        }

        public override int GetHashCode() {

            // Mixes each field in with multiplier 23 from seed 19; a null search text adds no
            // term, and Equals treats null and empty text as different.
            var hash = 19;
            hash = (23 * hash) + Include.GetHashCode();
            hash = (23 * hash) + _itemsPerPage.GetHashCode();
            if (_searchText != null) {
                hash = (23 * hash) + _searchText.GetHashCode();
            }
            hash = (23 * hash) + _sortBy.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The object casts keep the null checks from calling this operator again.
        /// </summary>
        public static bool operator ==(ItemSearchOptions lhs, ItemSearchOptions rhs) {
            if (ReferenceEquals(lhs, rhs))
                return true;

            if (((object)lhs == null) || ((object)rhs == null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator !=(ItemSearchOptions lhs, ItemSearchOptions rhs) {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Search text starts as an empty string, not null, so defaults compare equal to options
        /// holding empty text; page size comes from the program options.
        /// </summary>
        public static ItemSearchOptions DefaultFrom(PrimaryProgramOptions options) {
            return new ItemSearchOptions {
                Include = InventoryIncludeSetting.Normal,
                ItemsPerPage = options.SearchItemsPerPage,
                SearchText = "",
                SortBy = InventorySortBy.Name
            };
        }

        /// <summary>
        /// Differs from DefaultFrom only in Include.
        /// </summary>
        public static ItemSearchOptions RestockDefaultFrom(PrimaryProgramOptions options) {
            return new ItemSearchOptions {
                Include = InventoryIncludeSetting.OnlyRestock,
                ItemsPerPage = options.SearchItemsPerPage,
                SearchText = "",
                SortBy = InventorySortBy.Name
            };
        }
    }
}
