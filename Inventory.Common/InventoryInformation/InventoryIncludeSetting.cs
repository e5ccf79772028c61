/*
 * Three inventory include choices: normal, restock only, or all.
 */
namespace Inventory.Common.InventoryInformation
{
    public enum InventoryIncludeSetting { Normal, OnlyRestock, All }
}
