using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using Inventory.Program.Extensions;
using Inventory.Program.Resources;

namespace Inventory.Program
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : Window
   {
      private CancelEventHandler _windowClosingHandler;

      public MainWindow()
      {
         // initialize the proxy commands here to avoid handling
         // all of the XAM binding business
         SaveCommand = new ProxyCommand();
         PrintCommand = new ProxyCommand();
         InitializeComponent();

         _windowClosingHandler = Window_Closing;
         // The handler is kept in a field so Close(true) can detach exactly this delegate and skip
         // the data-loss prompt.
         Closing += _windowClosingHandler;

         (Application.Current as App).LoadTask.ContinueWith(x =>
            {
               // Runs only after the app's load task completed successfully, on the UI thread, so
               // persistence is ready and frame navigation is allowed. If loading fails, App shows
               // the error window instead.
               if (PersistenceContainer.Options.GetPrimaryProgramOptions().ShowFirstRun)
               {
                  mainFrame.Navigate(new FirstRunPage());
               }
               else if (PersistenceContainer.WorkInProgressPersistence.HasAnyDataForExisting())
               {
                  mainFrame.Navigate(new ErrorRestoreDataPage());
               }
               else
               {
                  mainFrame.Navigate(new HomePage());
               }

               // The window is declared hidden and is shown only once the first page has been
               // chosen.
               Visibility = Visibility.Visible;
               saveStatusBar.SubscribeTo(PersistenceContainer.Inventory);
               saveStatusBar.SubscribeTo(PersistenceContainer.Options);
               saveStatusBar.SubscribeTo(PersistenceContainer.Transaction);
               saveStatusBar.SubscribeTo(PersistenceContainer.Customer);
               // Builds one SingleOrderPage and discards it straight away; nothing keeps the
               // instance.
               GC.KeepAlive(new SingleOrderPage());
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
      }

      private void MainFrame_Navigated(object sender, NavigationEventArgs e)
      {
         // Get the current page, set the UI controls appropriately
         var currentPage = e.Content as BasePage;
         if (currentPage == null)
         {
            // Every page in the frame must derive from BasePage; the chrome below reads its flags.
            throw new BasePageExpectedException();
         }

         if (currentPage.EnableVerticalScroll)
         {
            mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
         }
         else
         {
            mainScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
         }

         if (currentPage.EnableHorizontalScroll)
         {
            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
         }
         else
         {
            mainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
         }

         // Set the up UI top bar features
         topMenu.IsEnabled = currentPage.EnableMenuBar;
         homeLink.IsEnabled = currentPage.EnableHomeButton;
         backLink.IsEnabled = currentPage.EnableBackButton;
         // The old width limit is always cleared first, so a page without LimitPageSize is not
         // held to the previous page's width.
         BindingOperations.ClearBinding(mainFrame, MaxWidthProperty);
         if (currentPage.LimitPageSize)
         {
            // Ties the frame's maximum width to the window's actual width, so the page wraps
            // instead of scrolling sideways.
            var bindingToUse = new Binding("ActualWidth")
            {
               RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
            };

            mainFrame.SetBinding(MaxWidthProperty, bindingToUse);
         }

         if (currentPage.EnableBackButton)
         {
            backLinkRectangle.Fill = SystemColors.WindowTextBrush;
         }
         else
         {
            backLinkRectangle.Fill = SystemColors.GrayTextBrush;
         }

         if (currentPage.EnableHomeButton)
         {
            homeLinkRectangle.Fill = SystemColors.WindowTextBrush;
         }
         else
         {
            homeLinkRectangle.Fill = SystemColors.GrayTextBrush;
         }

         // Needs to be done at the end, and to accomodate the BasePage_Loaded event.
         // A page kept in the journal comes back here, so its handler is not added twice.
         currentPage.Loaded -= this.CurrentPage_Loaded;
         currentPage.Loaded += this.CurrentPage_Loaded;
      }

      private void CurrentPage_Loaded(object sender, RoutedEventArgs e)
      {
         // Assumes the source is a BasePage, which MainFrame_Navigated guarantees by throwing
         // otherwise.
         var currentPage = e.Source as BasePage;

         // Set up this page for the current frame page
         mainScrollViewer.ScrollToHome();
         navLabel.Content = currentPage.Title;
         // Menu bindings go through the proxy commands, so only the backing command changes per
         // page.
         SaveCommand.BackingCommand = currentPage.SaveCommand;
         PrintCommand.BackingCommand = currentPage.PrintCommand;
      }

      private void Window_Closing(object sender, CancelEventArgs e)
      {
         // may be fairly new and nothing loaded yet...
         if (mainFrame == null)
         {
            return;
         }

         // Check for loss of data...
         var currentPage = mainFrame.Content as BasePage;
         // Closes with no prompt when the page has no unsaved data or has asked for the warning to
         // be suppressed.
         if (!currentPage.WillLoseDataOnNavigate || currentPage.SuppressNavigationWarning)
         {
            return;
         }

         var result = MessageBox.Show(ErrorResources.DataLossPrompt, InterfaceResources.ProgramName, MessageBoxButton.OKCancel);
         // Any answer other than OK cancels the close.
         e.Cancel = result != MessageBoxResult.OK;
      }

      #region helper methods

      public void Close(bool suppressDataLossPrompt)
      {
         // Detaching the closing handler skips the data-loss check for this close and for any
         // later one.
         if (suppressDataLossPrompt)
         {
            Closing -= _windowClosingHandler;
         }

         Close();
      }

      // The save command is held by the window as it should not differ from page to page.
      public ProxyCommand SaveCommand { get; private set; }

      // The print command is held by the window as it should not differ from page to page
      public ProxyCommand PrintCommand { get; private set; }

      #endregion

      #region Menu Control handlers...

      private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
      {
         mainFrame.Navigate(new AboutPage());
      }

      private void HomeButton_Click(object sender, RoutedEventArgs e)
      {
         // may be fairly new and nothing loaded yet...
         if (mainFrame == null || !(mainFrame.Content is BasePage))
         {
            return;
         }

         (mainFrame.Content as BasePage).GoHome();
      }

      private void BackButton_Click(object sender, RoutedEventArgs e)
      {
         // may be fairly new and nothing loaded yet...
         if (mainFrame == null || !(mainFrame.Content is BasePage))
         {
            return;
         }

         if (mainFrame.NavigationService.CanGoBack)
         {
            // Back only moves through the frame's journal; with no history it does nothing.
            mainFrame.NavigationService.GoBack();
         }
      }

      private void SaveMenuItem_Click(object sender, RoutedEventArgs e)
      {
         // There is a bug in TextBox implementation where the binding doesn't get the value updated into the VM...
         // this can be resolved by forcing the keyboard to refresh focus on it once or then return focus where
         // it was before - it'll be the same as execute save (which is implied).
         Keyboard.FocusedElement.RefreshFocus();

         // The menu item's command runs the page's save after this Click.
      }

      private void PrintMenuItem_Click(object sender, RoutedEventArgs e)
      {
         // There is a bug in TextBox implementation where the binding doesn't get the value updated into the VM...
         // this can be resolved by forcing the keyboard to refresh focus on it once or then return focus where
         // it was before - it'll be the same as execute save (which is implied).
         Keyboard.FocusedElement.RefreshFocus();

         // The menu item's command runs the page's print after this Click.
      }

      private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void OnlineHelpMenuItem_Click(object sender, RoutedEventArgs e)
      {
         System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(InterfaceResources.HelpSite) { UseShellExecute = true });
      }

      #endregion
   }
}
