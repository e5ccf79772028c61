/*
 * Declares the inventory item store: save, lookup by id, last-modified time, name and number
 * existence checks, and paged search by ItemSearchOptions through count, page count, single page
 * and page enumerable. It also exposes a restock count, item categories and a change notifier, and
 * BatchMode returns a disposable scope whose Parent refers back to a store.
 */
using System;
using System.Collections.Generic;
namespace Inventory.Common.InventoryInformation
{
    public interface IInventoryPersistence
    {
        PersistenceChangedNotifier<InventoryItem> InventoryChangedNotifier { get; }
        void Save(InventoryItem item);

        InventoryItem GetItem(long id);
        DateTime? GetItemLastModified(long id);
        long GetCount(ItemSearchOptions options);
        ICollection<InventoryItem> GetItems(ItemSearchOptions options, long pageNumber);
        IEnumerable<IEnumerable<InventoryItem>> GetEnumerableForPages(ItemSearchOptions options);
        long GetNumberOfPages(ItemSearchOptions options);
        long RestockCount { get; }
        /// <summary>
        /// The categories an item can be given.
        /// </summary>
        ICollection<ItemCategory> AllItemCategories { get; }
        bool ItemExistsWithName(string name);
        bool ItemExistsWithNumber(string number);
        IInventoryBatchPersistence BatchMode();
    }
}
