using System;
using System.Windows;
using System.Windows.Controls;
using Inventory.Common.InventoryInformation;
using Inventory.Program.Controls.ViewModel;

namespace Inventory.Program.Controls
{
    /// <summary>
    /// Searches the inventory and pages through the results; the selected item can be bound.
    /// </summary>
    public partial class InventoryControl : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding on SelectedItem receives the grid's selection.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty
            = DependencyProperty.Register("SelectedItem", typeof(InventoryItem), typeof(InventoryControl),
            new FrameworkPropertyMetadata(null) { BindsTwoWayByDefault = true });

        private InventoryControlViewModel _model;

        public InventoryControl()
        {
            // The view model exists before InitializeComponent so the bindings find it.
            _model = new InventoryControlViewModel();
            InitializeComponent();

            // Rows are coloured by stock status with the colours of the interface options.
            inventoryDataGrid.RowStyleSelector = new InventoryStyleSelector();
            quantityColumn.Visibility = _model.QuantityFieldsVisibility;
            _model.ExactNumberSearchSuccessful += (sender, e) =>
            {
                var handler = ExactNumberSearchSuccessful;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
        }

        /// <summary>
        /// Raised when a search by text finds exactly one item whose number is that text.
        /// </summary>
        public event EventHandler<ItemSearchEventArgs> ExactNumberSearchSuccessful;

        public InventoryControlViewModel Model { get { return _model; } }

        public InventoryItem SelectedItem
        {
            get { return GetValue(SelectedItemProperty) as InventoryItem; }
            set { SetValue(SelectedItemProperty, value); }
        }

        public DataGrid InventoryGrid { get { return inventoryDataGrid; } }

        public MenuItem EditContextMenuItem { get { return editContextMenuItem; } }

        /// <summary>
        /// Shows only the items that need restocking.
        /// </summary>
        public void EnableRestockMode()
        {
            _model.EnableRestockMode();
        }
    }
}
