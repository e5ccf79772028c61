/*
 * Reports whether a key is one of the four arrow keys; every other key, including Home or PageUp,
 * gives false.
 */
using System.Windows.Input;

namespace Inventory.UI {
    public static class KeyExtensions {
        public static bool IsNavigational(this Key key) {
            switch (key) {
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    return true;
                default:
                    return false;
            }
        }
    }
}
