/*
 * A transaction is either an order or a payment.
 */
namespace Inventory.Common.TransactionInformation
{
    public enum TransactionType { Order, Payment }
}
