namespace Inventory.Program
{
    using System.Windows;
    using System.Windows.Controls;
    using KSMVVM.WPF;
    using Resources;
    using UI;

    /// <summary>
    /// Edits the unit prices and costs of many items at once. The page tells its notices in a
    /// message box and is valid while no price in the grid has an input error.
    /// </summary>
    public partial class InventoryPriceUpdatePage : BasePage, INotifier, IValidatablePage
    {
        public InventoryPriceUpdatePage()
        {
            this.InitializeComponent();

            this.DataContext = new ViewModel.InventoryPriceUpdateViewModel(new PageNavigationService(this), this, this);
        }

        public bool IsPageValid
        {
            get
            {
                foreach (var item in this.priceDataGrid.Items)
                {
                    var row = this.priceDataGrid.ItemContainerGenerator.ContainerFromItem(item);
                    if (row != null && Validation.GetHasError(row))
                    {
                        return false;
                    }
                }

                return !Validation.GetHasError(this.priceDataGrid);
            }
        }

        public void Notify(string message)
        {
            MessageBox.Show(message, InterfaceResources.ProgramName, MessageBoxButton.OK);
        }
    }
}
