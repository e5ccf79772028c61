/*
 * Five statuses an inventory item can have, including NotApplicable.
 */
namespace Inventory.Common.InventoryInformation
{
    public enum InventoryItemStatus
    {
        InStock, LowStock, OutOfStock, Discontinued, NotApplicable
    }
}
