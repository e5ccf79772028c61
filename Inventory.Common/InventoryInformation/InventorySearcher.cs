namespace Inventory.Common.InventoryInformation
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Pages through inventory search results using the store's page count and GetItems.
    /// </summary>
    public sealed class InventorySearcher
        : BaseSearcher<ItemSearchOptions, InventoryItem>
    {
        private IInventoryPersistence _inventory;

        public InventorySearcher(
            IInventoryPersistence inventory,
            IOptionsPersistence optionsPersistence)
            : base(optionsPersistence)
        {
            _inventory = inventory;
            
            var opts = ItemSearchOptions
                .DefaultFrom(OptionsPersistence
                    .GetPrimaryProgramOptions());

            // A search is started at construction so CurrentPage is usable at once.
            NewSearch(
                opts);
        }

        public IInventoryPersistence InventoryPersistence
        {
            get
            {
                return _inventory;
            }
        }

        protected override long TotalNumberOfPages(
            ItemSearchOptions options)
        {
            return _inventory.GetNumberOfPages(options);
        }

        /// <summary>
        /// Each read queries the store again; nothing is cached here.
        /// </summary>
        public override ICollection<InventoryItem> CurrentPageBase
        {
            get
            {
                return _inventory.GetItems(
                    CurrentOptions,
                    CurrentPageNumber);
            }
        }

        /// <summary>
        /// Given an Id, starts a new search and outputs the page where the
        /// inventory item with the given Id can be found. An exception is
        /// thrown if the inventory item is not found. Sets the current page 
        /// number and current page to the page with that item.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ICollection<InventoryItem> NewSearchForPageWithItem(
            long id)
        {
            // Always restarts from the default search, so the current filter is dropped even when
            // the item would be on the current page.
            var found = false;
            var opts = OptionsPersistence.GetPrimaryProgramOptions();

            NewSearch(
                ItemSearchOptions.DefaultFrom(opts));
                
            // Walks pages in order until the item is found or there is no next page, so the cost
            // grows with the page the item sits on.
            while (true)
            {
                if (CurrentPage
                    .Any(i => i.Id == id))
                {
                    found = true;
                    break;
                }
                
                if (!HasNextPage)
                {
                    break;
                }
                
                GoToNextPage();
            }
            
            if (!found)
            {
                // When the item is not found the searcher is left on the last page.
                throw new ArgumentException(
                    "Item not found",
                    "id");
            }

            return CurrentPage;
        }
    }
}
