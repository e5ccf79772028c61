/*
 * Drives the page that creates or edits one order. Three factory methods build it: a fresh order
 * from the program options (or a stored draft in its place), a stored order loaded by id, or a
 * draft the caller supplies. Each one wraps the order in an OrderViewModel. Every change to the
 * order or to its lines marks the page as holding unsaved data, hides the draft notice and, while
 * drafting is on, writes the order to the work-in-progress store. Save and checkout may first go
 * through a warning page. Either path then deletes the draft, stores the order and its payment
 * method, and goes back or on to a print preview.
 */
using Inventory.Common;
using Inventory.Program.Extensions;
using Inventory.ViewModel.TransactionInformation;
using Inventory.Program.Resources;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.UI;
using KSMVVM.WPF.ViewModel;
using KSMVVM.WPF;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Inventory.Program.ViewModel
{
    public sealed partial class SingleOrderViewModel : NavigatableViewModelBase
    {
        /// <summary>
        /// The view model around the edited order; its Data is the object that gets stored, drafted
        /// and reset.
        /// </summary>
        private OrderViewModel _order;
        private OrderItemViewModel _selectedItem;
        private InventoryItem _selectedInventoryItem;
        /// <summary>
        /// The customer for Order.CustomerId, or null when there is none; it supplies the default
        /// discount and tax exemption for lines.
        /// </summary>
        private Customer _currentCustomer;
        /// <summary>
        /// Set to true by both change handlers and cleared only by the draft reset.
        /// </summary>
        private bool _willLoseDataOnNavigate;
        private bool _suppressNavigationWarning;
        private Visibility _wipGridVisibility;
        private Visibility _itemRoundingErrorVisibility;
        /// <summary>
        /// While true, the change handlers write the order as a draft. DisableWorkInProgress clears
        /// it, and WorkInProgressResetAction sets it again.
        /// </summary>
        private bool _saveWorkInProgressData;

        #region Factory Methods
        public static SingleOrderViewModel NewModel(IAppNavigationService nav, IValidatablePage page)
        {
            // A fresh order takes the default sales tax and rounding type from the primary
            // options.
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            var newOrder = new Order(options.DefaultSalesTax, options.RoundingType, true);

            // A stored draft, if there is one, replaces the fresh order, so the page resumes the
            // unsaved work.
            var workInProgress = PersistenceContainer.WorkInProgressPersistence.Get<Order>();
            if (workInProgress != null)
            {
                newOrder = workInProgress;
            }

            var retval = new SingleOrderViewModel(new OrderViewModel(newOrder), nav, page);
            
            // The draft notice is shown only when the store reports a draft for a new order; the
            // first edit collapses it again.
            if (PersistenceContainer.WorkInProgressPersistence.HasDataForNew<Order>())
            {
                retval.WorkInProgressGridVisibility = Visibility.Visible;
            }

            return retval;
        }

        /// <summary>
        /// Loads the stored order by id without looking for a draft.
        /// </summary>
        public static SingleOrderViewModel ExistingModel(long orderId, IAppNavigationService nav, IValidatablePage page)
        {
            return new SingleOrderViewModel(
                new OrderViewModel(PersistenceContainer.Transaction.GetOrder(orderId)), nav, page);
        }

        public static SingleOrderViewModel FromWorkInProgress(Order workInProgress, IAppNavigationService nav, IValidatablePage page)
        {
            return new SingleOrderViewModel(new OrderViewModel(workInProgress), nav, page)
            {
                WorkInProgressGridVisibility = Visibility.Visible
            };
        }
        #endregion

        /// <summary>
        /// Edits the order through its view model; changes mark the page dirty and are kept as a
        /// draft.
        /// </summary>
        private SingleOrderViewModel(OrderViewModel order, IAppNavigationService nav, IValidatablePage page)
            : base(nav)
        {
            _order = order;
            Page = page;
            _wipGridVisibility = Visibility.Collapsed;
            _itemRoundingErrorVisibility = Visibility.Collapsed;
            _saveWorkInProgressData = true;
            // The customer is looked up only when the order has one, so lines added to an order
            // without a customer get no discount and are not tax exempt.
            if (order.HasCustomerId)
            {
                _currentCustomer = PersistenceContainer.Customer.GetCustomer(order.CustomerId);
            }

            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            SalesTaxText = order.SalesTaxPercentage.ToFormattedPercentageString(CultureInfo.CurrentCulture);
            // With automatic numbering the number is given on the first save.
            OrderNumberEnabled = !options.HasNextOrderNumber;

            // From here on, each edit to the order or its list of lines runs the two handlers
            // further down.
            Order.PropertyChanged += Order_PropertyChanged;
            Order.Items.ListChanged += Order_ListChanged;

            // This command passes a parameter, which SelectCustomerAction ignores.
            SelectCustomer = new KSMVVM.WPF.CustomCommand(SelectCustomerAction);
            ClearCustomer = new BasicCommand(ClearCustomerAction, CanClearCustomer);
            AddOrderItem = new BasicCommand(AddOrderItemAction, CanAddOrderItem);
            RemoveOrderItem = new BasicCommand(RemoveOrderItemAction, CanRemoveOrderItem);
            // Checkout and Save share CanSave, so both need a valid order and a valid page.
            Checkout = new BasicCommand(CheckoutAction, CanSave);
            Save = new BasicCommand(SaveAction, CanSave);
            Cancel = new BasicCommand(() => Nav.GoBack());
            Delete = new BasicCommand(DeleteAction);
            AddSpecialOrderItem = new BasicCommand(AddSpecialOrderItemAction);
            WorkInProgressReset = new BasicCommand(WorkInProgressResetAction);
            MoveSelectedItemUp = new BasicCommand(MoveSelectedItemUpAction, CanMoveSelectedItemUp);
            MoveSelectedItemDown = new BasicCommand(MoveSelectedItemDownAction, CanMoveSelectedItemDown);
        }

        #region Properties
        public System.Windows.Input.ICommand SelectCustomer { get; private set; }
        public System.Windows.Input.ICommand ClearCustomer { get; private set; }

        public System.Windows.Input.ICommand AddOrderItem { get; private set; }
        public System.Windows.Input.ICommand RemoveOrderItem { get; private set; }

        public System.Windows.Input.ICommand Checkout { get; private set; }
        public System.Windows.Input.ICommand Save { get; private set; }
        public System.Windows.Input.ICommand Cancel { get; private set; }
        public System.Windows.Input.ICommand Delete { get; private set; }

        public System.Windows.Input.ICommand AddSpecialOrderItem { get; private set; }

        public System.Windows.Input.ICommand WorkInProgressReset { get; private set; }

        public System.Windows.Input.ICommand MoveSelectedItemUp { get; private set; }
        public System.Windows.Input.ICommand MoveSelectedItemDown { get; private set; }

        #region Presentation Model Properties
        public OrderViewModel Order
        {
            get { return _order; }
            private set
            {
                if (_order != value)
                {
                    _order = value;
                    OnPropertyChanged("Order");
                }
            }
        }

        public OrderItemViewModel SelectedOrderItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedOrderItem");
                }
            }
        }

        public InventoryItem SelectedInventoryItem
        {
            get { return _selectedInventoryItem; }
            set
            {
                if (_selectedInventoryItem != value)
                {
                    _selectedInventoryItem = value;
                    OnPropertyChanged("SelectedInventoryItem");
                }
            }
        }
        #endregion

        public IValidatablePage Page { get; private set; }

        /// <summary>
        /// A null item is ignored. A new line gets the customer category's discount and tax
        /// exemption, or 0 and false when there is no customer or no category.
        /// </summary>
        public void AddToOrder(InventoryItem itemToAdd)
        {
            if (itemToAdd == null)
                return;

            Order.AddInventoryItem(itemToAdd, DefaultDiscountRate, DefaultTaxExempt);
        }
        public void RemoveFromOrder(OrderItemViewModel item)
        {
            if (item != null)
            {
                Order.RemoveItem(item);
            }
        }

        public bool WillLoseDataOnNavigate
        {
            get { return _willLoseDataOnNavigate; }
            set
            {
                if (_willLoseDataOnNavigate != value)
                {
                    _willLoseDataOnNavigate = value;
                    OnPropertyChanged("WillLoseDataOnNavigate");
                }
            }
        }
        public bool SuppressNavigationWarning
        {
            get { return _suppressNavigationWarning; }
            set
            {
                if (_suppressNavigationWarning != value)
                {
                    _suppressNavigationWarning = value;
                    OnPropertyChanged("SuppressNavigationWarning");
                }
            }
        }

        /// <summary>
        /// An Id of 0 marks an order that is not yet stored, so there is nothing to delete and the
        /// button is hidden.
        /// </summary>
        public Visibility DeleteButtonVisibility
        {
            get
            {
                if (Order.Id == 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility WorkInProgressGridVisibility
        {
            get { return _wipGridVisibility; }
            set
            {
                if (_wipGridVisibility != value)
                {
                    _wipGridVisibility = value;
                    OnPropertyChanged("WorkInProgressGridVisibility");
                }
            }
        }

        public string SalesTaxText { get; private set; }
        public bool OrderNumberEnabled { get; private set; }

        /// <summary>
        /// The options are read on each get, and the message names the options' rounding first and
        /// the order's second. For example, with options RoundUp and an order using RoundDown, the
        /// format receives the RoundUp text and then the RoundDown text; when both match, the
        /// message is empty.
        /// </summary>
        public string OptionsRoundingErrorMessage
        {
            get
            {
                var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
                if (options.RoundingType != _order.RoundingType)
                {
                    return string.Format(CultureInfo.InvariantCulture, ErrorResources.RoundingTypeDiscrepancyFormat,
                            GetString(options.RoundingType), GetString(_order.RoundingType));
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Maps each rounding type to its display text; any other value throws
        /// NotSupportedException.
        /// </summary>
        private static string GetString(RoundingType roundingType)
        {
            switch (roundingType)
            {
                case RoundingType.RoundDown:
                    return InterfaceResources.OptionsPage_RoundDown;
                case RoundingType.RoundUp:
                    return InterfaceResources.OptionsPage_RoundUp;
                case RoundingType.RoundUpHalf:
                    return InterfaceResources.OptionsPage_RoundHalf;
            }

            throw new NotSupportedException();
        }
        /// <summary>
        /// Uses the same comparison as OptionsRoundingErrorMessage, so the message and its
        /// visibility agree.
        /// </summary>
        public Visibility OptionsRoundingErrorVisibility
        {
            get
            {
                if (PersistenceContainer.Options.GetPrimaryProgramOptions().RoundingType != _order.RoundingType)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility ItemRoundingErrorVisibility
        {
            get { return _itemRoundingErrorVisibility; }
            set
            {
                if (_itemRoundingErrorVisibility != value)
                {
                    _itemRoundingErrorVisibility = value;
                    OnPropertyChanged("ItemRoundingErrorVisibility");
                }
            }
        }
        /// <summary>
        /// The notice is also shown when Order is null.
        /// </summary>
        public Visibility NoCustomerNoticeVisibility
        {
            get 
            {
                if (Order != null && Order.HasCustomerId)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        #endregion Properties

        #region Property Listening and Save Methods
        /// <summary>
        /// Falls back to 0 when there is no customer or the customer has no category.
        /// </summary>
        private decimal DefaultDiscountRate
        {
            get
            {
                if (_currentCustomer == null || _currentCustomer.Category == null)
                {
                    return 0.0m;
                }
                return _currentCustomer.Category.DefaultDiscountRate;
            }
        }
        private bool DefaultTaxExempt
        {
            get
            {
                if (_currentCustomer == null || _currentCustomer.Category == null)
                {
                    return false;
                }
                return _currentCustomer.Category.DefaultTaxExempt;
            }
        }

        /// <summary>
        /// Runs for every property change of the order. It marks the page dirty and hides the draft
        /// notice before checking which property changed.
        /// </summary>
        private void Order_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WillLoseDataOnNavigate = true;
            WorkInProgressGridVisibility = Visibility.Collapsed;

            if (e.PropertyName == "CustomerId")
            {
                var old = _currentCustomer;
                // A CustomerId of 0 means the customer was cleared; existing lines then keep the
                // discounts and tax flags they already have.
                if (Order.CustomerId == 0)
                {
                    _currentCustomer = null;
                }
                else
                {
                    _currentCustomer = PersistenceContainer.Customer.GetCustomer(Order.CustomerId);
                    // Each line takes the new customer's discount rate, including special-order
                    // lines.
                    foreach (var item in Order.Items)
                    {
                        item.DiscountRate = DefaultDiscountRate;
                        // The tax flag is reapplied only to lines with a nonzero inventory Id
                        // whose item is not tax exempt by default. Special-order lines (Id 0) and
                        // default-exempt items keep their own flag.
                        if (item.Id != 0 && !PersistenceContainer.Inventory.GetItem(item.Id).TaxExemptByDefault)
                        {
                            item.IsTaxExempt = DefaultTaxExempt;       
                        }   
                    }
                }

                // The notice changes only when the presence of a customer changes. Going from
                // customer A to customer B raises nothing; going from no customer to A does.
                if ((old == null) != (_currentCustomer == null))
                {
                    OnPropertyChanged("NoCustomerNoticeVisibility");
                }
            }
            else if (e.PropertyName == "RoundingType")
            {
                // Both rounding members are recomputed on get, so raising their names is enough to
                // refresh them.
                OnPropertyChanged("OptionsRoundingErrorMessage");
                OnPropertyChanged("OptionsRoundingErrorVisibility");
            }

            // Subtotal, tax amount and total are skipped because they only follow other edits. A
            // change of Id turns drafting off and removes the draft instead of writing one.
            if (!new string[] { "Subtotal", "SalesTaxAmount", "Total"}.Contains(e.PropertyName) && _saveWorkInProgressData)
            {
                if (e.PropertyName == "Id")
                {
                    DisableWorkInProgress();
                }
                else
                {
                    PersistenceContainer.WorkInProgressPersistence.Save(Order.Data);
                }
            }
        }

        /// <summary>
        /// Adding, removing or changing lines marks the page dirty and drafts the order in the same
        /// way as a property change.
        /// </summary>
        private void Order_ListChanged(object sender, ListChangedEventArgs e)
        {
            WillLoseDataOnNavigate = true;
            WorkInProgressGridVisibility = Visibility.Collapsed;
            if (_saveWorkInProgressData)
            {
                PersistenceContainer.WorkInProgressPersistence.Save(Order.Data);
            }
        }
        #endregion Property Listening and Save Methods

        #region Command Action and CanExecute Methods
        /// <summary>
        /// Turns drafting off, then deletes the new-order draft when Id is 0 or the draft kept
        /// under the order's Id otherwise. Drafting stays off until the reset action turns it back
        /// on.
        /// </summary>
        private void DisableWorkInProgress()
        {
            _saveWorkInProgressData = false;
            if (Order.Id == 0)
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>();
            }
            else
            {
                PersistenceContainer.WorkInProgressPersistence.Delete<Order>(Order.Id);
            }
        }

        /// <summary>
        /// Checks the order's own validity together with the page's input validation.
        /// </summary>
        private bool CanSave() { return Order.IsValid() && Page.IsPageValid; }
        private void DoSave()
        {
            // Set before any navigation this method may start.
            SuppressNavigationWarning = true;
            // ShowWarningPage returns true once it has navigated to the warning page, and that
            // page's yes action then does the saving.
            if (!ShowWarningPage(false))
            {
                // Drafts are removed before the order is saved. As after the warning page, a
                // plain save returns to the previous page.
                DisableWorkInProgress();
                PersistenceContainer.Transaction.Save(Order.Data);
                PersistenceContainer.Transaction.AddPaymentMethod(Order.PaymentMethod);
                Nav.GoBack();
            }
        }

        /// <summary>
        /// Follows the same steps as DoSave but ends on the print preview instead of going back.
        /// </summary>
        private void DoCheckout()
        {
            SuppressNavigationWarning = true;
            if (!ShowWarningPage(true))
            {
                DisableWorkInProgress();
                PersistenceContainer.Transaction.Save(Order.Data);
                PersistenceContainer.Transaction.AddPaymentMethod(Order.PaymentMethod);
                Nav.Navigate<PrintPreviewOrderPage>(
                    () => new PrintPreviewOrderPage(Order.Data, PrintPreviewOrderPage.SourcePage.OrderPage)
                );
            }
        }

        private bool ShowWarningPage(bool isCheckoutCommand)
        {
            // For example, a total of 0.00 with the warning option on opens the warning page,
            // while a total of 12.50 is saved at once. With the option off, no total triggers the
            // warning.
            bool shouldWarn = Order.Total <= 0.0m && PersistenceContainer.Options.GetWpfOptions().ShowTransactionAmountWarning;
            if (shouldWarn)
            {
                var title = InterfaceResources.Transaction_WarningTitle;
                var message = InterfaceResources.Transaction_WarningMessage;
                // The first argument says whether the warning should keep showing; when it is
                // false, the option is switched off for later orders. The remaining steps repeat
                // the direct save and checkout paths.
                Action<bool, IAppNavigationService> yesAction = (showWarning, callbackNav) =>
                {
                    if (!showWarning)
                    {
                        PersistenceContainer.Options.DisableWarning("ShowTransactionAmountWarning");
                    }

                    DisableWorkInProgress();
                    PersistenceContainer.Transaction.Save(Order.Data);
                    PersistenceContainer.Transaction.AddPaymentMethod(Order.PaymentMethod);
                    if (isCheckoutCommand)
                    {
                        callbackNav.Navigate<PrintPreviewOrderPage>(
                            () => new PrintPreviewOrderPage(Order.Data, PrintPreviewOrderPage.SourcePage.OrderPage)
                        );
                    }
                    else
                    {
                        // Navigation in the callback uses the service that the warning page hands
                        // over, not Nav.
                        callbackNav.GoBack();
                    }
                };
                var warningPage = new WarningPage(title, message, yesAction);
                Nav.Navigate<WarningPage>(() => warningPage);
            }
            return shouldWarn;
        }

        private void CheckoutAction()
        {
            DoCheckout();
        }

        private void SaveAction()
        {
            DoSave();
        }

        /// <summary>
        /// Only opens the delete page; the draft and the order itself are left untouched here.
        /// </summary>
        private void DeleteAction()
        {
            SuppressNavigationWarning = true;
            Nav.Navigate<DeleteTransactionPage>(
                () => new DeleteTransactionPage(Order.Data)
            );
        }

        private void AddSpecialOrderItemAction()
        {
            // A special-order line has inventory Id 0, so a later customer change leaves its tax
            // flag alone.
            AddToOrder(new InventoryItem() { Id = 0, Name = InterfaceResources.SingleOrderItemPage_SpecialOrderName });
        }
        /// <summary>
        /// Discards the draft and undoes all edits. A new order goes back to the option defaults,
        /// and a stored order is reloaded from the store.
        /// </summary>
        private void WorkInProgressResetAction()
        {
            WorkInProgressGridVisibility = Visibility.Collapsed;
            DisableWorkInProgress();
            if (Order.Id == 0)
            {
                var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
                // The handlers stay attached here, but drafting is already off, so the reset
                // writes no draft.
                Order.Data.Reset(options.DefaultSalesTax, options.RoundingType);
                _currentCustomer = null;
            }
            else
            {                
                var id = Order.Id;
                // The handlers are detached while the stored copy is loaded, so the reload neither
                // writes a draft nor reapplies customer defaults to the lines.
                Order.PropertyChanged -= Order_PropertyChanged;
                Order.Items.ListChanged -= Order_ListChanged;
                var original = PersistenceContainer.Transaction.GetOrder(id);
                Order.Data.Reset(original);
                _currentCustomer = PersistenceContainer.Customer.GetCustomer(Order.CustomerId); 
                Order.PropertyChanged += Order_PropertyChanged;
                Order.Items.ListChanged += Order_ListChanged;
            }
            // Drafting resumes for later edits. The dirty flag is cleared last because the
            // new-order branch's reset can set it.
            _saveWorkInProgressData = true;
            WillLoseDataOnNavigate = false;
        }

        private void SelectCustomerAction(object parameter)
        {
            // Set before leaving for the customer picker, which receives the order data to place
            // the chosen customer on.
            SuppressNavigationWarning = true;
            Nav.Navigate<SelectCustomerPage>(
                () => new SelectCustomerPage(Order.Data)
            );
        }
        private void ClearCustomerAction()
        {
            // Setting 0 runs Order_PropertyChanged, which clears _currentCustomer and updates the
            // notice.
            Order.CustomerId = 0;
        }
        private bool CanClearCustomer()
        {
            return _order != null && _order.HasCustomerId;
        }

        private void RemoveOrderItemAction()
        {
            RemoveFromOrder(SelectedOrderItem);
        }
        private bool CanRemoveOrderItem()
        {
            return SelectedOrderItem != null;
        }

        private void AddOrderItemAction()
        {
            AddToOrder(SelectedInventoryItem);
        }
        private bool CanAddOrderItem()
        {
            return SelectedInventoryItem != null;
        }

        private void MoveSelectedItemUpAction()
        {
            // Moves the selected line one place toward the start of the list, in the order itself
            // too, so that it is saved and printed in the order shown.
            var selected = SelectedOrderItem;
            // The order data is moved first with its list notices turned off; the following move
            // in Order.Items is the one the view shows.
            MoveInOrderData(() => Order.Data.Items.MoveBack(selected.Data));
            Order.Items.MoveBack(selected);
        }
        private bool CanMoveSelectedItemUp()
        {
            return SelectedOrderItem != null;
        }

        private void MoveSelectedItemDownAction()
        {
            // Moves the selected line one place toward the end of the list, in the order too.
            var selected = SelectedOrderItem;
            MoveInOrderData(() => Order.Data.Items.MoveForward(selected.Data));
            Order.Items.MoveForward(selected);
        }

        /// <summary>
        /// Reorders the order's own lines without list notices, which would make the order view
        /// model rebuild its line models; the move in Order.Items that follows is the one shown.
        /// </summary>
        private void MoveInOrderData(Action move)
        {
            // The finally block turns notices back on even if the move throws.
            Order.Data.Items.RaiseListChangedEvents = false;
            try
            {
                move();
            }
            finally
            {
                Order.Data.Items.RaiseListChangedEvents = true;
            }
        }
        private bool CanMoveSelectedItemDown()
        {
            return SelectedOrderItem != null;
        }
        #endregion Command Action and CanExecute Methods
    }
}
