/*
 * Kinds an item can be: Item, Labor or Unknown.
 */
namespace Inventory.Common
{
    public enum ItemCategory { Item, Labor, Unknown }
}
