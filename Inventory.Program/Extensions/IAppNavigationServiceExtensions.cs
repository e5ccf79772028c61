/*
 * Shortcuts for navigating to the error page or the home page; the error page is built with the
 * navigation service's current page and the message to show.
 */
using KSMVVM.WPF;

namespace Inventory.Program.Extensions
{
    /// <summary>
    /// Contains extension methods for the IAppNavigationService interface.
    /// </summary>
    public static class IAppNavigationServiceExtensions
    {
        public static void GoToErrorPage(this IAppNavigationService nav, string message)
        {
            nav.Navigate<ErrorPage>(() => new ErrorPage(nav.CurrentPage, message));
        }

        public static void GoHome(this IAppNavigationService nav)
        {
            nav.Navigate<HomePage>(() => new HomePage());
        }
    }
}
