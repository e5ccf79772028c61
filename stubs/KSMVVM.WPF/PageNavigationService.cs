// Stand-in for KSMVVM.WPF (the author's own MVVM library, served by no registry): only what this
// program calls.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace KSMVVM.WPF
{
    /// <summary>
    /// Navigates through the frame that hosts the page it was made for. Pages make it in their
    /// constructors, before a frame holds them, so the page's NavigationService is looked up when
    /// it is needed.
    /// </summary>
    public class PageNavigationService : IAppNavigationService
    {
        private readonly Page _page;
        private NavigationService _service;

        public PageNavigationService(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            _page = page;
        }

        /// <summary>
        /// The page this service was made for.
        /// </summary>
        public Page CurrentPage
        {
            get { return _page; }
        }

        private NavigationService Service
        {
            get
            {
                // The last service found is kept for calls made after the page has left its frame,
                // such as a second GoBack in a row.
                _service = NavigationService.GetNavigationService(_page) ?? _service;
                if (_service == null)
                {
                    throw new InvalidOperationException("The page is not hosted in a frame or navigation window.");
                }
                return _service;
            }
        }

        public void Navigate<T>(Func<T> createPage) where T : Page
        {
            this.Service.Navigate(createPage());
        }

        /// <summary>
        /// Goes back one journal entry, so two calls in a row step back two pages.
        /// </summary>
        public void GoBack()
        {
            var service = this.Service;
            if (service.CanGoBack)
            {
                service.GoBack();
            }
        }
    }
}
