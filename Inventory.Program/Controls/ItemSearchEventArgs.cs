using Inventory.Common.InventoryInformation;
using System;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// EventArgs for search events in the item search control.
    /// </summary>
    public sealed class ItemSearchEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">The item.</param>
        public ItemSearchEventArgs(InventoryItem item)
        {
            // Item may be null; nothing here checks it.
            Item = item;
        }

        /// <summary>
        /// The item associated with this event.
        /// </summary>
        public InventoryItem Item { get; private set; }
    }
}
