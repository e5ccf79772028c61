/*
 * Lets a user build a list of scanned inventory items for a bin check. Items reach the view model
 * in three ways: by dragging from the inventory grid onto the entered-items grid, by an exact
 * number search, or by a double-click that runs the model's add command. The navigation-warning
 * state lives in the view model, and the page properties only forward to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Program.Controls;
using Inventory.Program.ViewModel;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to view the scanned results from bin checks and check them
    /// against the program database.
    /// </summary>
    public partial class InventoryCheckScanPage : BasePage
    {
        private InventoryCheckScanViewModel _model;

        /// <summary>
        /// Creates a new InventoryCheckScanPage with an empty <see cref="InventoryCheckScanViewModel"/>
        /// model.
        /// </summary>
        public InventoryCheckScanPage()
        {
            InitializeComponent();
            _model = new InventoryCheckScanViewModel(new PageNavigationService(this));
            DataContext = _model;
            inventoryControl.InventoryGrid.MouseMove += new MouseEventHandler(InventoryControl_MouseMove);
        }

        /// <inheritdoc />
        public override bool WillLoseDataOnNavigate
        {
            get { return _model.WillLoseDataOnNavigate; }
            set { _model.WillLoseDataOnNavigate = value; }
        }

        /// <inheritdoc />
        public override bool SuppressNavigationWarning
        {
            get { return _model.SuppressNavigationWarning; }
            set { _model.SuppressNavigationWarning = value; }
        }

        private void InventoryControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Pressing on a scroll bar's chrome or thumb also moves the mouse with the left button
            // down, so those sources are ignored to keep scrolling from starting a drag. Without a
            // pressed left button no drag starts.
            if (e.OriginalSource.GetType().ToString().Equals("Microsoft.Windows.Themes.ScrollChrome") || 
                e.OriginalSource.GetType() == typeof(System.Windows.Controls.Primitives.Thumb) || 
                e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            InventoryItem selectedItem = inventoryControl.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            // The payload is the item read again from inventory storage by Id, not the grid's row
            // object, and the drag only offers a copy effect.
            InventoryItem dragItem = PersistenceContainer.Inventory.GetItem(selectedItem.Id);
            DragDrop.DoDragDrop(this, dragItem, DragDropEffects.Copy);
        }

        private void EnteredItemsGrid_Drop(object sender, DragEventArgs e)
        {
            // This is null when the dragged data holds no InventoryItem, and the drop is then left
            // unhandled.
            object data = e.Data.GetData(typeof(InventoryItem));
            if (data == null)
            {
                return;
            }
            _model.AddItem(data as InventoryItem);
            e.Handled = true;
        }

        private void InventoryControl_ExactNumberSearchSuccessful(object sender, ItemSearchEventArgs e)
        {
            _model.AddItem(e.Item);
        }

        private void inventoryControl_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Checking CanExecute keeps a double-click from running the command while the model
            // disallows adding.
            if (_model.AddItemCommand.CanExecute(null))
            {
                _model.AddItemCommand.Execute(null);
            }
        }

    }
}
