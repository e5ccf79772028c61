using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Inventory.Program.Resources;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// Every page of the main frame. MainWindow reads the flags below to set up its chrome and its
    /// menu commands; leaving a page that would lose data asks first.
    /// </summary>
    public class BasePage : Page
    {
        private static readonly ICommand UnsupportedCommand = new BasicCommand(() => { }, () => false);

        private NavigationService _navigationService;

        public BasePage()
            : this(false)
        {
        }

        /// <summary>
        /// A page made with keepAlive true stays alive in the journal.
        /// </summary>
        public BasePage(bool keepAlive)
        {
            this.KeepAlive = keepAlive;
            this.Loaded += this.BasePage_LoadedBase;
            this.Unloaded += this.BasePage_UnloadedBase;
        }

        public virtual bool EnableVerticalScroll { get { return true; } }

        public virtual bool EnableHorizontalScroll { get { return true; } }

        public virtual bool EnableMenuBar { get { return true; } }

        public virtual bool EnableHomeButton { get { return true; } }

        public virtual bool EnableBackButton { get { return true; } }

        public virtual bool LimitPageSize { get { return false; } }

        public virtual bool WillLoseDataOnNavigate { get; set; }

        public virtual bool SuppressNavigationWarning { get; set; }

        /// <summary>
        /// Whether the menu's command of that name ("Save", "Print") acts on this page.
        /// </summary>
        public virtual bool SupportsCommand(string name)
        {
            return false;
        }

        /// <summary>
        /// The DataContext's Save command where the page supports it, else one that never runs.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return this.DataContextCommand("Save"); }
        }

        /// <summary>
        /// The DataContext's Print command where the page supports it, else one that never runs.
        /// </summary>
        public ICommand PrintCommand
        {
            get { return this.DataContextCommand("Print"); }
        }

        public void GoHome()
        {
            this.NavigationService.Navigate(new HomePage());
        }

        /// <summary>
        /// Goes to the page and leaves this one out of the back history.
        /// </summary>
        protected void ReplaceWith(Page page)
        {
            var service = this.NavigationService;
            NavigatedEventHandler removeThisPage = null;
            removeThisPage = (sender, e) =>
            {
                service.Navigated -= removeThisPage;
                if (service.CanGoBack)
                {
                    service.RemoveBackEntry();
                }
            };
            service.Navigated += removeThisPage;
            service.Navigate(page);
        }

        private ICommand DataContextCommand(string name)
        {
            if (this.DataContext != null && this.SupportsCommand(name))
            {
                // The most derived declaration wins where a view model hides an inherited member.
                for (var type = this.DataContext.GetType(); type != null; type = type.BaseType)
                {
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (property != null && typeof(ICommand).IsAssignableFrom(property.PropertyType))
                    {
                        return property.GetValue(this.DataContext, null) as ICommand ?? UnsupportedCommand;
                    }
                }
            }

            return UnsupportedCommand;
        }

        private void BasePage_LoadedBase(object sender, RoutedEventArgs e)
        {
            // Pages refresh their state when loaded, so the commands are asked again what they
            // can do.
            CommandManager.InvalidateRequerySuggested();
            _navigationService = this.NavigationService;
            if (_navigationService != null)
            {
                _navigationService.Navigating += this.NavigationService_Navigating;
            }
        }

        private void BasePage_UnloadedBase(object sender, RoutedEventArgs e)
        {
            if (_navigationService != null)
            {
                _navigationService.Navigating -= this.NavigationService_Navigating;
                _navigationService = null;
            }
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!this.WillLoseDataOnNavigate || this.SuppressNavigationWarning)
            {
                return;
            }

            var result = MessageBox.Show(ErrorResources.DataLossPrompt, InterfaceResources.ProgramName, MessageBoxButton.OKCancel);
            e.Cancel = result != MessageBoxResult.OK;
        }
    }
}
