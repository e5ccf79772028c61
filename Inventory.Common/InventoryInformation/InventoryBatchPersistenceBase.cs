/*
 * Provides the shared save path for batch inventory persistence. Save validates the item and
 * stamps LastModified with local time. It then adds the item when Id is zero and stores the
 * returned key, or otherwise updates it. Subclasses supply AddBase, UpdateBase and Get, and every
 * save is reported through Parent's InventoryChangedNotifier.
 */
namespace Inventory.Common.InventoryInformation {
    using System;

    using Extensions;

    public abstract class InventoryBatchPersistenceBase : IInventoryBatchPersistence, IDisposable {
        bool _disposed;

        protected InventoryBatchPersistenceBase(IInventoryPersistence parent) {
            Parent = parent;
        }

        public void Save(InventoryItem item) {
            item.Validate();
            if (item.Id == 0) {
                item.LastModified = DateTime.Now;
                item.Id = AddBase(item);
                Parent.InventoryChangedNotifier.Notify(PersistenceChangedEventArgs<InventoryItem>.GenerateArgsForAdd(item));
            } else {
                // Read before UpdateBase so the update notification can carry the stored state
                // alongside the new one.
                var before = Get(item.Id);
                item.LastModified = DateTime.Now;
                UpdateBase(item);
                Parent.InventoryChangedNotifier.Notify(PersistenceChangedEventArgs<InventoryItem>.GenerateArgsForUpdate(before, item));
            }
        }

        protected abstract long AddBase(InventoryItem item);

        protected abstract void UpdateBase(InventoryItem item);

        public abstract InventoryItem Get(long itemId);

        public IInventoryPersistence Parent { get; private set; }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                _disposed = true;
            }
        }
    }
}
