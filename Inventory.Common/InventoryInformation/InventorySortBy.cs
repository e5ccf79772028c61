/*
 * Three keys an inventory listing can be sorted by.
 */
namespace Inventory.Common.InventoryInformation
{
    public enum InventorySortBy
    {
        Name, Number, InventoryQuantity
    }
}
