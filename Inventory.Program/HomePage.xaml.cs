/*
 * Code-behind for the home page. Each time it loads, it clears the navigation back stack, applies
 * the notification and error styles, refreshes its view model and explains any disabled links. The
 * explanation lists a line for missing customers and one for missing transactions. It is hidden
 * only when both customers and transactions exist. The back button is turned off.
 */
namespace Inventory.Program
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Resources;
    using ViewModel;

    public partial class HomePage : BasePage
    {
        private HomeViewModel _model;

        public HomePage()
            : base(true)
        {
            this.InitializeComponent();

            this._model = new HomeViewModel(new KSMVVM.WPF.PageNavigationService(this));
            this.DataContext = this._model;
            this.Loaded += (object sender, RoutedEventArgs args) =>
            {
                // Removing every back entry makes the home page the root of the journal, so back
                // navigation cannot return to pages visited before it.
                while (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.RemoveBackEntry();
                }

                this.networkConnectionLabel.Style = this.FindResource("homePageError") as Style;
                this.newVersionGrid.Style = this.FindResource("homePageNotification") as Style;
                this.newVersionBorder.Style = this.FindResource("homePageNotificationBorder") as Style;

                // Refresh comes before the checks below so that HasCustomers and HasTransactions
                // reflect the current data each time the page loads.
                this._model.Refresh();

                if (this._model.HasCustomers && this._model.HasTransactions)
                {
                    this.disabledLinkExplanation.Visibility = Visibility.Collapsed;
                }
                else
                {
                    var message = new List<string>();
                    if (!this._model.HasCustomers)
                    {
                        message.Add(InterfaceResources.HomePage_NoCustomers);
                    }

                    if (!this._model.HasTransactions)
                    {
                        message.Add(InterfaceResources.HomePage_NoTransactions);
                    }

                    // With neither customers nor transactions, the two resource messages are
                    // joined with a newline onto two lines. With one missing, only its line is
                    // shown.
                    this.disabledLinkExplanation.Content = string.Join("\n", message);
                    this.disabledLinkExplanation.Visibility = Visibility.Visible;
                }
            };
        }

        public override bool EnableBackButton
        {
            get
            {
                return false;
            }
        }
    }
}
