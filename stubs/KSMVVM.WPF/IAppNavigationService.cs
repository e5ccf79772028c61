// Stand-in for KSMVVM.WPF (the author's own MVVM library, served by no registry): only what this
// program calls.
using System;
using System.Windows.Controls;

namespace KSMVVM.WPF
{
    /// <summary>
    /// Page navigation as the view models see it.
    /// </summary>
    public interface IAppNavigationService
    {
        Page CurrentPage { get; }

        void Navigate<T>(Func<T> createPage) where T : Page;

        void GoBack();
    }
}
