/*
 * Supplies shared inventory storage behavior on top of abstract add, update and query hooks that
 * concrete stores implement. Save validates an item, stamps LastModified, sends it to AddBase or
 * UpdateBase, and then raises a change notification through InventoryChangedNotifier. Paging
 * helpers combine GetCount with the options' page size and fetch pages through GetItems.
 */
namespace Inventory.Common.InventoryInformation
{
    using System;
    using System.Collections.Generic;
    using Extensions;

    public abstract class InventoryPersistenceBase
        : IInventoryPersistence
    {
        public InventoryPersistenceBase()
            : base()
        {
            // The notifier is created once per instance and its setter is private, so subscribers
            // stay attached to the same object for the store's lifetime.
            InventoryChangedNotifier = new PersistenceChangedNotifier<InventoryItem>();
        }
        
        public PersistenceChangedNotifier<InventoryItem> InventoryChangedNotifier
        {
            get;
            private set;
        }

        #region Abstract Methods

        protected abstract long AddBase(
            InventoryItem item);

        protected abstract void UpdateBase(
            InventoryItem item);
            
        public abstract InventoryItem GetItem(
            long id);

        public abstract long GetCount(
            ItemSearchOptions options);

        public abstract ICollection<InventoryItem> GetItems(
            ItemSearchOptions options,
            long pageNumber);

        public abstract bool ItemExistsWithName(
            string name);

        public abstract bool ItemExistsWithNumber(
            string number);

        public abstract IInventoryBatchPersistence BatchMode();

        public abstract ICollection<ItemCategory> AllItemCategories { get; }

        #endregion

        #region Public Methods

        public void Save(
            InventoryItem item)
        {
            // Validation runs before the Id is inspected or any store method is called.
            item.Validate();

            // An Id of zero marks an unsaved item; the id returned by AddBase is written back, so
            // a later Save of the same object takes the update path.
            if (item.Id == 0)
            {
                item.LastModified = DateTime.Now;
                item.Id = AddBase(item);

                // generate the event args
                InventoryChangedNotifier.Notify(
                    PersistenceChangedEventArgs<InventoryItem>.GenerateArgsForAdd(item));

                return;
            }
            else
            {
                // The stored item is read before UpdateBase runs, so the update event can pair the
                // prior stored state with the new one.
                var oldItem = GetItem(item.Id);
                item.LastModified = DateTime.Now;
                UpdateBase(item);

                // generate the event args
                InventoryChangedNotifier.Notify(
                    PersistenceChangedEventArgs<InventoryItem>.GenerateArgsForUpdate(oldItem, item));
            }
        }

        public virtual DateTime? GetItemLastModified(
            long id)
        {
            var item = GetItem(id);

            if (item == null)
            {
                throw new ArgumentException("not found", "id");
            }

            return item.LastModified;
        }

        public IEnumerable<IEnumerable<InventoryItem>> GetEnumerableForPages(
            ItemSearchOptions options)
        {
            // The page count is taken once, when enumeration begins; pages are numbered from zero,
            // and each GetItems call happens only as the caller advances.
            var totalNumberOfPages = GetNumberOfPages(options);

            for (long pageNumber = 0;
                pageNumber < totalNumberOfPages;
                pageNumber++)
            {
                yield return GetItems(options, pageNumber);
            }
        }

        public long GetNumberOfPages(
            ItemSearchOptions options)
        {
            return InventoryMath.NumberOfPages(
                GetCount(options),
                options.ItemsPerPage);
        }

        public long RestockCount
        {
            get
            {
                // Restock options are rebuilt from the default program options on every read.
                var options = ItemSearchOptions.RestockDefaultFrom(
                    PrimaryProgramOptions.Default);

                return GetCount(options);
            }
        }

        #endregion
    }
}
