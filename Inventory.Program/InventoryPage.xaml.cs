using System.Windows;
using System.Windows.Input;
using Inventory.Common.InventoryInformation;
using Inventory.Program.Controls;
using Inventory.Program.ViewModel;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to view and edit <see cref="InventoryItem"/>s.
    /// </summary>
    public partial class InventoryPage : BasePage
    {
        private InventoryViewModel _model;

        /// <summary>
        /// Creates a new InventoryPage.
        /// </summary>
        public InventoryPage()
            : this(false)
        {
        }

        /// <summary>
        /// Creates a new <see cref="InventoryPage"/> with the given restock mode.
        /// </summary>
        /// <param name="restockMode">Whether to create the page with restock
        /// mode enabled.</param>
        protected InventoryPage(bool restockMode)
        {
            InitializeComponent();
            _model = new InventoryViewModel(new PageNavigationService(this));
            this.DataContext = _model;
            if (restockMode)
            {
                // Restock mode is set on the control before the edit command is wired up.
                InventoryControl.EnableRestockMode();
            }
            InventoryControl.EditContextMenuItem.Command = _model.EditItem;
        }

        /// <summary>
        /// Gets an InventoryPage in restock mode.
        /// </summary>
        /// <returns>An InventoryPage in restock mode.</returns>
        public static InventoryPage RestockItemsPage()
        {
            return new InventoryPage(restockMode: true);
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached on load and detached on unload, so a page that stays in the
            // journal holds no subscription to the grid and never handles double-clicks twice.
            InventoryControl.InventoryGrid.PreviewMouseDoubleClick += InventoryGrid_PreviewMouseDoubleClick;
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            InventoryControl.InventoryGrid.PreviewMouseDoubleClick -= InventoryGrid_PreviewMouseDoubleClick;
        }

        private void InventoryGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = _model.SelectedItem;
            if (selectedItem != null)
            {
                // Navigation passes only the id, so the item page loads its own copy.
                NavigationService.Navigate(new SingleItemPage(selectedItem.Id));
            }
        }
    }
}
