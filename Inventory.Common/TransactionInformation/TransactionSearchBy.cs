/*
 * Transaction search filter: none, or by customer id.
 */
namespace Inventory.Common.TransactionInformation
{
    public enum TransactionSearchBy
    {
        None, CustomerId
    }
}
