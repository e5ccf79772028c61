/*
 * Two grades of severity for an inventory check discrepancy.
 */
namespace Inventory.Common.InventoryInformation.Check
{
    public enum DiscrepancySeverity { Low, High }
}
