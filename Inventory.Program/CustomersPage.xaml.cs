/*
 * Code-behind for the customer list page: it creates the customers view model and makes it the
 * data context. It also routes the embedded customer control's edit and transactions menu items to
 * the model's commands. A double-click on the grid opens the selected customer's own page.
 */
namespace Inventory.Program
{
    using KSMVVM.WPF;
    using System.Windows;
    using System.Windows.Input;

    public partial class CustomersPage : BasePage
    {
        private ViewModel.CustomersModel _model;

        public CustomersPage()
        {
            this.InitializeComponent();

            // The model gets a navigation service built around this page. The context menu items
            // are bound here in code rather than through the data context.
            this._model = new ViewModel.CustomersModel(new PageNavigationService(this));
            this.DataContext = this._model;
            this.CustomersControl.EditContextMenuItem.Command = this._model.EditSelectedCustomer;
            this.CustomersControl.TransactionsMenuItem.Command = this._model.ShowSelectedCustomerTransactions;
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached on every Loaded and detached on every Unloaded, so a page
            // that is shown again holds one subscription, not one per visit.
            this.CustomersControl.CustomerGrid.PreviewMouseDoubleClick += this.CustomerGrid_PreviewMouseDoubleClick;
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CustomersControl.CustomerGrid.PreviewMouseDoubleClick -= this.CustomerGrid_PreviewMouseDoubleClick;
        }

        private void CustomerGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedCustomer = this._model.SelectedCustomer;
            // The preview event fires for a double-click anywhere on the grid, so the page
            // navigates only when a customer is actually selected.
            if (selectedCustomer != null)
            {
                this.NavigationService.Navigate(new SingleCustomerPage(selectedCustomer.Id));
            }
        }
    }
}
