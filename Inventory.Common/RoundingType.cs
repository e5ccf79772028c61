/*
 * Rounding modes numbered from one, so the default zero matches none.
 */
namespace Inventory.Common
{
    public enum RoundingType { RoundUp = 1, RoundDown = 2, RoundUpHalf = 3 }
}
