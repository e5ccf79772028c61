/*
 * Lists the two fields a customer search can match against.
 */
namespace Inventory.Common.CustomerInformation
{
    public enum CustomerSearchBy
    {
        NameOrNumber, PhoneNumber
    }
}
