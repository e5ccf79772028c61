/*
 * Declares a disposable batch scope that saves and reads inventory items and exposes its parent
 * store.
 */
using System;
namespace Inventory.Common.InventoryInformation
{
    public interface IInventoryBatchPersistence : IDisposable
    {
        IInventoryPersistence Parent { get; }
        void Save(InventoryItem item);
        InventoryItem Get(long itemId);
    }
}
