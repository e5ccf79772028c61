/*
 * Refreshes focus on an element by moving keyboard focus to the next element and then back one
 * step from wherever focus landed.
 */
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.Extensions
{
    public static class IInputElementExtensions
    {
        public static void RefreshFocus(this IInputElement element)
        {
            // A null element or one that is not a UIElement is left alone.
            UIElement elem = element as UIElement;
            if (elem != null)
            {
                elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                UIElement focused = Keyboard.FocusedElement as UIElement;
                if (focused != null)
                {
                    focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }
    }
}
