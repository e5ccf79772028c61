/*
 * Reports whether inventory persistence holds any items, asking for a count with the include
 * setting All so that no item is filtered out.
 */
using Inventory.Common.InventoryInformation;

namespace Inventory.Program.Extensions
{
    /// <summary>
    /// Contains extension methods for the IInventoryPersistence interface.
    /// </summary>
    public static class IInventoryPersistenceExtensions
    {
        public static bool HasItems(this IInventoryPersistence persistence)
        {
            ItemSearchOptions options = new ItemSearchOptions()
            {
                Include = InventoryIncludeSetting.All,
                ItemsPerPage = 20
            };

            return persistence.GetCount(options) > 0;
        }
    }
}
