/*
 * Edits an order that is either new, loaded by id, or rebuilt from work in progress, and every
 * constructor ends in Initialize. Initialize fills the payment methods, sizes the shipping box,
 * marks editable columns and hooks up dragging from the inventory grid. Items join the order by
 * drag and drop, exact number search or double-click. On load a saved order is first checked
 * against its stored last-modified time. Only if the order is current does the page start
 * listening for navigation and application exit, which delete the order's work-in-progress record
 * when the user leaves.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Program.Controls;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using Inventory.UI;
using KSMVVM.WPF;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to create and edit an <see cref="Order"/>.
    /// </summary>
    public partial class SingleOrderPage : BasePage, IValidatablePage
    {
        private SingleOrderViewModel _model;

        /// <summary>
        /// Creates a new SingleOrderPage with a model of a newly-created order.
        /// </summary>
        public SingleOrderPage()
        {
            InitializeComponent();
            _model = SingleOrderViewModel.NewModel(new PageNavigationService(this), this);
            DataContext = _model;
            Initialize();
        }

        /// <summary>
        /// Creates a new SingleOrderPage with a model of an order fetched from the database.
        /// </summary>
        /// <param name="id">The id of the order to fetch and edit.</param>
        public SingleOrderPage(long id)
        {
            InitializeComponent();
            // Only the two existing-order constructors set this title; the parameterless one
            // leaves Title as it is.
            base.Title = InterfaceResources.SingleOrderPage_TitleExisting;
            _model = SingleOrderViewModel.ExistingModel(id, new PageNavigationService(this), this);
            DataContext = _model;
            Initialize();
        }

        /// <summary>
        /// Creates a new <see cref="SingleOrderPage"/> with a model based on work in progress.
        /// </summary>
        /// <param name="workInProgress">The work in progress to base the model on.</param>
        public SingleOrderPage(Order workInProgress)
        {
            InitializeComponent();
            base.Title = InterfaceResources.SingleOrderPage_TitleExisting;
            _model = SingleOrderViewModel.FromWorkInProgress(workInProgress, new PageNavigationService(this), this);
            this.DataContext = _model;
            Initialize();
        }

        private void Initialize()
        {
            foreach (var method in PersistenceContainer.Transaction.PaymentMethods)
            {
                paymentMethodComboBox.Items.Add(method);
            }

            // This code sets the minimum width of the shipping box to twice the width of seven underscores.
            Typeface storedFont = new Typeface(
                shippingTextBox.FontFamily, shippingTextBox.FontStyle,
                shippingTextBox.FontWeight, shippingTextBox.FontStretch);
            FormattedText underscore = new FormattedText("_______", CultureInfo.CurrentCulture, 
                System.Windows.FlowDirection.LeftToRight, storedFont, 
                shippingTextBox.FontSize, Brushes.Black);
            // For example, if seven underscores measure 35 units in the box's font, its minimum
            // width becomes 70.
            shippingTextBox.MinWidth = underscore.Width * 2;

            // Mark the columns that can be edited
            foreach (DataGridColumn col in orderDataGrid.Columns)
            {
                // Only editable columns get the editableGridTemplate header, so read-only columns
                // keep their default header.
                if (!col.IsReadOnly)
                    col.HeaderTemplate = FindResource("editableGridTemplate") as DataTemplate;
            }

            inventoryControl.InventoryGrid.MouseMove += InventoryGrid_MouseMove;
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The handler removes itself first, so it acts on one navigation per Loaded
            // subscription.
            NavigationService.Navigating -= NavigationService_Navigating;

            Type destination = e.Content.GetType();
            // Going to the customer or delete pages keeps the work-in-progress record. Any other
            // destination deletes it when the order has a nonzero Id.
            if (destination == typeof(SelectCustomerPage) ||
                destination == typeof(DeleteTransactionPage))
            {
                return;
            }

            if (_model.Order.Id != 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>(_model.Order.Id);
            }
        }

        private void InventoryGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Presses on scroll bar chrome or thumbs are ignored so that scrolling never starts a
            // drag, and so is any move without the left button down.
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
            // The dragged payload is the item read again from inventory storage by Id, offered
            // with a copy effect.
            InventoryItem dragItem = PersistenceContainer.Inventory.GetItem(selectedItem.Id);
            DragDrop.DoDragDrop(this, dragItem, DragDropEffects.Copy);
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

        /// <inheritdoc />
        public override bool SupportsCommand(string name)
        {
            return name == "Save";
        }

        /// <inheritdoc />
        public bool IsPageValid
        {
            get
            {
                // A row scrolled out of view has no generated container and no input in edit, so
                // it is skipped.
                foreach (var row in orderDataGrid.Items)
                {
                    var container = orderDataGrid.ItemContainerGenerator.ContainerFromItem(row);
                    if (container == null)
                    {
                        continue;
                    }
                    if (Validation.GetHasError(container))
                    {
                        return false;
                    }
                }
                // Every row with a generated container has passed at this point, so the grid's own
                // error state is checked last.
                return !Validation.GetHasError(orderDataGrid);
            }
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            // In this staleness check, an Id of 0 skips the lookup, and a missing timestamp on
            // either side becomes DateTime.MinValue. A stored time newer than the order's replaces
            // this page with the expired-data error.
            if (_model.Order.Id != 0)
            {
                DateTime lastModified;
                try
                {
                    lastModified = PersistenceContainer.Transaction.GetTransactionLastModified(_model.Order.Id)
                        ?? DateTime.MinValue;
                }
                catch (ArgumentException)
                {
                    // Cleared before replacing, so the swap is not treated as discarding unsaved
                    // work. Returning here also skips the subscriptions below, so neither
                    // Navigating nor Exit handling will delete the work-in-progress record.
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
                if ((_model.Order.LastModified ?? DateTime.MinValue) < lastModified)
                {
                    WillLoseDataOnNavigate = false;
                    ReplaceWith(new ErrorPage(this, ErrorResources.ExpiredData));
                    return;
                }
            }

            // These subscriptions are undone in BasePage_Unloaded, and the Navigating handler also
            // unsubscribes itself when it fires.
            NavigationService.Navigating += NavigationService_Navigating;
            Application.Current.Exit += Current_Exit;
            SuppressNavigationWarning = false;
            inventoryControl.PreviewMouseDoubleClick += inventoryControl_PreviewMouseDoubleClick;
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            // NavigationService can be null once the page is unloaded, so it is checked before
            // unsubscribing.
            if (NavigationService != null)
            {
                NavigationService.Navigating -= NavigationService_Navigating;
            }
            Application.Current.Exit -= Current_Exit;
            inventoryControl.PreviewMouseDoubleClick -= inventoryControl_PreviewMouseDoubleClick;
        }

        private void inventoryControl_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // CanExecute guards the double-click, so it does nothing while the model disallows
            // adding an order item.
            if (_model.AddOrderItem.CanExecute(null))
            {
                _model.AddOrderItem.Execute(null);
            }
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            // A nonzero exit code leaves the work-in-progress record in place. Only a normal exit
            // with a saved order deletes it.
            if (_model.Order.Id != 0 && e.ApplicationExitCode == 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>(_model.Order.Id);
            }
        }

        private void OrderGrid_Drop(object sender, DragEventArgs e)
        {
            // This is null when the dropped data carries no InventoryItem, and the drop is then
            // not marked handled.
            object data = e.Data.GetData(typeof(InventoryItem));
            if (data == null)
            {
                return;
            }
            _model.AddToOrder(data as InventoryItem);
            e.Handled = true;
        }

        private void Inventory_ExactNumberSearchSuccessful(object sender, ItemSearchEventArgs e)
        {
            _model.AddToOrder(e.Item);
        }
    }
}
