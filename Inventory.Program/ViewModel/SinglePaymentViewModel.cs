using KSMVVM.WPF;
using Inventory.Common.TransactionInformation;
using Inventory.UI;
using Inventory.Program.Resources;
using System.Windows;
using System.Windows.Input;
using Inventory.Program.Extensions;
using Inventory.Common.Extensions;
using System.Collections;
using System.ComponentModel;

namespace Inventory.Program.ViewModel
{
    public sealed partial class SinglePaymentViewModel : NavigatableViewModelBase
    {
        private Payment _payment;
        private bool _suppressNavigationWarning = false;
        private bool _willLoseDataOnNavigate = false;
        private Visibility _balancesWarningVisibility = Visibility.Collapsed;
        private Visibility _wipGridVisibility = Visibility.Collapsed;
        private IValidatablePage _page;
        private bool _saveWorkInProgressData = false;

        /// <summary>
        /// Edits the payment; changes mark the page dirty and are kept as a draft.
        /// </summary>
        private SinglePaymentViewModel(Payment payment, IAppNavigationService nav, IValidatablePage page)
            : base(nav)
        {
            _payment = payment;
            _page = page;
            _saveWorkInProgressData = true;
            Payment.PropertyChanged += Payment_PropertyChanged;

            // With automatic numbering the number is given on the first save.
            EnableNumberEdit = !PersistenceContainer.Options.GetPrimaryProgramOptions().HasNextPaymentNumber;
            PaymentMethodItemsSource = PersistenceContainer.Transaction.PaymentMethods;

            Finish = new BasicCommand(ExecuteFinish, CanSave);
            Save = new BasicCommand(ExecuteSave, CanSave);
            Cancel = new BasicCommand(() => Nav.GoBack());
            SelectCustomer = new BasicCommand(DoSelectCustomer);
            DeletePayment = new BasicCommand(DoDeletePayment);
            WorkInProgressReset = new BasicCommand(DoWorkInProgressReset);
        }

        /// <summary>
        /// Returns a new view model for a new payment.
        /// Loads data from work in progress if it is present.
        /// </summary>
        public static SinglePaymentViewModel NewModel(IAppNavigationService nav, IValidatablePage page)
        {
            // Starts blank and is replaced by the saved draft when one exists, so a new-payment
            // page resumes unfinished work.
            Payment payment = new Payment();

            Payment wipItem = PersistenceContainer.WorkInProgressPersistence.Get<Payment>();
            if (wipItem != null)
            {
                payment = wipItem;
            }

            SinglePaymentViewModel model = new SinglePaymentViewModel(payment, nav, page);

            // The draft banner shows only when a draft for a new payment exists, not merely
            // because a payment object was loaded.
            if (PersistenceContainer.WorkInProgressPersistence.HasDataForNew<Payment>())
                model.WorkInProgressGridVisibility = Visibility.Visible;

            return model;
        }

        /// <summary>
        /// Returns a new view model for an existing payment with the specified id.
        /// </summary>
        public static SinglePaymentViewModel ExistingModel(long paymentId, IAppNavigationService nav, IValidatablePage page) 
        {
            return new SinglePaymentViewModel(PersistenceContainer.Transaction.GetPayment(paymentId), nav, page);
        }

        /// <summary>
        /// Loads the specified work in progress payment as the view model payment object.
        /// </summary>
        public static SinglePaymentViewModel FromWorkInProgress(Payment wipItem, IAppNavigationService nav, IValidatablePage page)
        {
            return new SinglePaymentViewModel(wipItem, nav, page)
            {
                WorkInProgressGridVisibility = Visibility.Visible
            };
        }

        /// <summary>
        /// The payment backed by this view model.
        /// </summary>
        public Payment Payment
        {
            get { return _payment; }
            private set
            {
                if (_payment != value)
                {
                    _payment = value;
                    OnPropertyChanged("Payment");
                }
            }
        }

        /// <summary>
        /// Save the payment and end current editing.
        /// </summary>
        public ICommand Finish { get; private set; }
        
        /// <summary>
        /// Save the payment without ending current editing.
        /// </summary>
        public ICommand Save { get; private set; }

        /// <summary>
        /// Navigates back without making any changes.
        /// </summary>
        public ICommand Cancel { get; private set; }

        /// <summary>
        /// Navigates to a page where the user can select a customer for the payment.
        /// </summary>
        public ICommand SelectCustomer { get; private set; }

        /// <summary>
        /// Deletes the payment.
        /// </summary>
        public ICommand DeletePayment { get; private set; }

        /// <summary>
        /// Discards work in progress.
        /// </summary>
        public ICommand WorkInProgressReset { get; private set; }

        /// <summary>
        /// Gets the payment method items.
        /// </summary>
        public IEnumerable PaymentMethodItemsSource { get; private set; }

        /// <summary>
        /// Controls whether the interface should give the user a warning.
        /// </summary>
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

        /// <summary>
        /// Controls if the interface should notify the user that they are about
        /// to have unsaved data overwritten or cleared.
        /// </summary>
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
        /// Gets the visibility of the 'Delete payment' button.
        /// </summary>
        public Visibility DeleteButtonVisibility
        {
            get
            {
                if (Payment.Id <= 0)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the warning about balances.
        /// </summary>
        public Visibility BalancesWarningVisibility
        {
            get { return _balancesWarningVisibility; }
            set
            {
                if (_balancesWarningVisibility != value)
                {
                    _balancesWarningVisibility = value;
                    OnPropertyChanged("BalancesWarningVisibility");
                }
            }
        }

        /// <summary>
        /// Gets whether the number field is enabled for editing by the user. 
        /// </summary>
        public bool EnableNumberEdit { get; private set; }

        /// <summary>
        /// Gets the visibility of the work in progress warning.
        /// </summary>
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

        private void DoFinish()
        {
            // Set before the warning check so that leaving the page, directly or through the
            // warning page, raises no unsaved-data prompt.
            SuppressNavigationWarning = true;

            // A true result means the warning page has taken over saving and navigation, so
            // nothing is saved here.
            if (!ShowWarningPage(isFinishOperation: true))
            {
                // The draft is removed before saving; the save may assign an Id, and the property
                // handler deletes the draft on an Id change anyway.
                DisableWorkInProgress();
                PersistenceContainer.Transaction.Save(Payment);
                PersistenceContainer.Transaction.AddPaymentMethod(Payment.PaymentMethod);
                Nav.GoBack();
            }
        }

        private void DoSave()
        {
            if (!ShowWarningPage(isFinishOperation: false))
            {
                DisableWorkInProgress();
                PersistenceContainer.Transaction.Save(Payment);
                PersistenceContainer.Transaction.AddPaymentMethod(Payment.PaymentMethod);
                // The page stays open, so later edits are kept as a draft of the saved payment.
                _saveWorkInProgressData = true;
            }
        }

        /// <summary>
        /// Returns true when the amount is zero or negative and the option allows the warning. The
        /// save then happens only if the user accepts on the warning page.
        /// </summary>
        private bool ShowWarningPage(bool isFinishOperation)
        {
            bool isWarningNeeded = Payment.Amount <= 0
                && PersistenceContainer.Options.GetWpfOptions().ShowTransactionAmountWarning;

            if (isWarningNeeded)
            {
                WarningPage page = new WarningPage(InterfaceResources.Transaction_WarningTitle, 
                    InterfaceResources.Transaction_WarningMessage,
                    (bool showWarning, IAppNavigationService nav) =>
                    {
                        if (!showWarning)
                            PersistenceContainer.Options.DisableWarning("ShowTransactionAmountWarning");

                        DisableWorkInProgress();
                        PersistenceContainer.Transaction.Save(Payment);
                        PersistenceContainer.Transaction.AddPaymentMethod(Payment.PaymentMethod);

                        // The first GoBack leaves the warning page. A finish needs a second GoBack
                        // to leave the payment page as well.
                        nav.GoBack();

                        if (isFinishOperation)
                            nav.GoBack();
                    });

                Nav.Navigate<WarningPage>(() => page);
            }

            return isWarningNeeded;
        }

        private bool CanSave()
        {
            // Both the payment's own rules and the page's input validation must pass.
            return Payment.IsValid() && _page.IsPageValid;
        }

        /// <summary>
        /// Any edit marks the page dirty and hides the draft banner, since the draft no longer
        /// matches what is shown.
        /// </summary>
        private void Payment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WillLoseDataOnNavigate = true;

            WorkInProgressGridVisibility = Visibility.Collapsed;
            if (_saveWorkInProgressData)
            {
                // An Id change means the payment has been stored, so the draft is discarded
                // instead of rewritten.
                if (e.PropertyName == "Id")
                {
                    DisableWorkInProgress();
                }
                else
                {
                    PersistenceContainer.WorkInProgressPersistence.Save<Payment>(Payment);
                }
            }
        }

        private void DisableWorkInProgress()
        {
            _saveWorkInProgressData = false;

            // Drafts for new payments are stored without a key; drafts for existing ones are
            // stored by their Id.
            if (Payment.Id == 0)
                PersistenceContainer.WorkInProgressPersistence.Delete<Payment>();
            else
                PersistenceContainer.WorkInProgressPersistence.Delete<Payment>(Payment.Id);
        }

        private void ExecuteSave()
        {
            DoSave();
        }

        private void ExecuteFinish()
        {
            DoFinish();
        }

        private void DoSelectCustomer()
        {
            // Cleared so the customer selection page opens without a lost-data prompt.
            WillLoseDataOnNavigate = false;
            Nav.Navigate<SelectCustomerPage>(() => new SelectCustomerPage(Payment));
        }

        private void DoDeletePayment()
        {
            WillLoseDataOnNavigate = false;
            Nav.Navigate<DeleteTransactionPage>(() => new DeleteTransactionPage(Payment));
        }

        private void DoWorkInProgressReset()
        {
            // Unhooked first so that replacing Payment does not write a fresh draft or mark the
            // page dirty.
            Payment.PropertyChanged -= Payment_PropertyChanged;
            WorkInProgressGridVisibility = Visibility.Collapsed;
            DisableWorkInProgress();

            // A new payment resets to blank; an existing one is reloaded from storage, dropping
            // the draft edits.
            if (Payment.Id == 0)
            {
                Payment = new Payment();
            }
            else
            {
                long paymentId = Payment.Id;
                Payment = PersistenceContainer.Transaction.GetPayment(paymentId);
            }

            Payment.PropertyChanged += Payment_PropertyChanged;
            // Draft saving resumes only once the handler is reattached to the replacement payment.
            _saveWorkInProgressData = true;
        }
    }
}
