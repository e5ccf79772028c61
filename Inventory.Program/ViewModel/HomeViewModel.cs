/*
 * Backs the home page. It exposes navigation commands grouped under GoToPage for binding, along
 * with the title and several notes. Refresh builds the title from the company name and shows a
 * restock note when inventory tracking is on and items need reordering. When update notifications
 * are enabled, Refresh also checks the server version asynchronously. The transactions and new
 * payment commands stay disabled until persistence reports transactions or customers; once set,
 * those flags never go back to false.
 */
using Inventory.Common;
using Inventory.Common.Extensions;
using Inventory.Program.Extensions;
using Inventory.Program.Properties;
using Inventory.Program.Resources;
using KSMVVM.WPF;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public sealed class HomeViewModel : Inventory.UI.NavigatableViewModelBase
    {
        private Visibility _restockNoteVisibility;
        private Visibility _newVersionNoteVisibility;
        private Visibility _connectionErrorNoteVisibility;
        private String _restockNoteText;
        private String _title;
        /// <summary>
        /// Becomes true in Refresh once a customer exists; it gates the NewPayment command and
        /// backs HasCustomers.
        /// </summary>
        private Boolean _newPaymentPageEnabled;
        /// <summary>
        /// Becomes true in Refresh once a transaction exists; it gates the ViewTransactions command
        /// and backs HasTransactions.
        /// </summary>
        private Boolean _viewTransactionsPageEnabled;

        /// <summary>
        /// Initializes a new instance of the HomeViewModel class.
        /// </summary>
        public HomeViewModel(IAppNavigationService nav) : base(nav)
        {
            // Both update notes stay hidden until Refresh's version check completes.
            NewVersionNoteVisibility = Visibility.Collapsed;
            ConnectionErrorNoteVisibility = Visibility.Collapsed;
            // UseShellExecute lets the site string be opened by the system's default handler
            // rather than run as a program.
            this.GoToSite = new BasicCommand(() => Process.Start(new ProcessStartInfo(InterfaceResources.ProgramSite) { UseShellExecute = true }));
            var gotoRestockCommand = new BasicCommand(() => Nav.Navigate<InventoryPage>(()=> InventoryPage.RestockItemsPage()));
            var gotoOptionsCommand = new BasicCommand(delegate { Nav.Navigate<OptionsPage>(() => new OptionsPage()); });
            // CanExecute reads the field directly, so the command becomes enabled after Refresh
            // sets the flag to true.
            var transactionsCommand = new BasicCommand(
                delegate { Nav.Navigate<TransactionsPage>(() => new TransactionsPage()); },
                ()=> _viewTransactionsPageEnabled);
            var singleOrderCommand = new BasicCommand(
                delegate { Nav.Navigate<SingleOrderPage>(() =>new SingleOrderPage()); }
                /* always allowed */);
            var singlePaymentCommand = new BasicCommand(
                delegate { Nav.Navigate<SinglePaymentPage>(() => new SinglePaymentPage()); },
                ()=> _newPaymentPageEnabled);
            var manageCustomersCommand = new BasicCommand(
                delegate { Nav.Navigate<ManageCustomersPage>(() => new ManageCustomersPage()); }
                /* always allowed */);
            var manageInventoryCommand = new BasicCommand(
                delegate { Nav.Navigate<ManageInventoryPage>(() => new ManageInventoryPage()); }
                /* always allowed */);
            // No CanExecute is given, so this command is always allowed.
            var importExportCommand = new BasicCommand(
                delegate { Nav.Navigate<ImportExportPage>(() => new ImportExportPage()); });
            GoToPage = new
            {
                Restock = gotoRestockCommand,
                ManageCustomers = manageCustomersCommand,
                NewOrder = singleOrderCommand,
                NewPayment = singlePaymentCommand,
                ViewTransactions = transactionsCommand,
                Options = gotoOptionsCommand,
                ManageInventory = manageInventoryCommand,
                ImportExport = importExportCommand
            };

            //Anonymous types.
            //Runtime binding to {Binding Path=GoToPage.Restock} or whatever
            //Used to declare commands to be consumed by the View.
            //GoToPage is consumed as a field or property to access individual commands

            //Note, the model needs to be set before this code will run, which in practice it is
            PersistenceContainer.Options.GetPrimaryProgramOptions();
        }

        #region Public Properties

        /// <summary>
        /// Typed as Object so that view bindings reach the anonymous type's properties through
        /// runtime reflection.
        /// </summary>
        public Object GoToPage { get; private set; }

        public Visibility RestockNoteVisibility
        {
            get { return _restockNoteVisibility; }
            set
            {
                if (_restockNoteVisibility != value)
                {
                    _restockNoteVisibility = value;
                    OnPropertyChanged("RestockNoteVisibility");
                }
            }
        }

        public Visibility NewVersionNoteVisibility
        {
            get { return _newVersionNoteVisibility; }
            set
            {
                if (_newVersionNoteVisibility != value)
                {
                    _newVersionNoteVisibility = value;
                    OnPropertyChanged("NewVersionNoteVisibility");
                }
            }
        }

        public Visibility ConnectionErrorNoteVisibility
        {
            get { return _connectionErrorNoteVisibility; }
            set
            {
                if (_connectionErrorNoteVisibility != value)
                {
                    _connectionErrorNoteVisibility = value;
                    OnPropertyChanged("ConnectionErrorNoteVisibility");
                }
            }
        }

        /// <summary>
        /// Read from application settings on each access; no change notification is raised for it.
        /// </summary>
        public Visibility ManageInventoryVisibility
        {
            get
            {
                return Settings.Default.EnableInventory ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ICommand GoToSite { get; private set; }

        public String RestockNoteText
        {
            get { return _restockNoteText; }
            set
            {
                if (_restockNoteText != value)
                {
                    _restockNoteText = value;
                    OnPropertyChanged("RestockNoteText");
                }
            }
        }

        public String Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public Boolean HasTransactions
        {
            get { return _viewTransactionsPageEnabled; }
        }

        public Boolean HasCustomers
        {
            get { return _newPaymentPageEnabled; }
        }

        #endregion Public Properties

        /// <summary>
        /// Refresh all properties and fields to latest values
        /// </summary>
        public void Refresh()
        {
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            //Set the use friendly name
            if (String.IsNullOrEmpty(options.CompanyName))
            {
                Title = InterfaceResources.HomePage_Title;
            }
            else
            {
                // The title is formatted with the invariant culture, while the restock count below
                // uses the current culture.
                Title = String.Format(
                    CultureInfo.InvariantCulture,
                    InterfaceResources.HomePage_TitleWithCompanyName,
                    options.CompanyName);
            }
            // The count is read on every refresh, but the note is shown only when quantity
            // tracking is enabled.
            Int64 restockCount = PersistenceContainer.Inventory.RestockCount;
            //Configure reorder note
            if (options.TrackInventoryQuantities == true && restockCount != 0)
            {
                RestockNoteVisibility = Visibility.Visible;
                // A count of 1 uses the singular resource; a count of 3, for example, is written
                // into the plural format.
                String summary = (restockCount == 1) ?
                    InterfaceResources.HomePage_ReorderOne :
                    String.Format(
                        CultureInfo.CurrentCulture,
                        InterfaceResources.HomePage_ReorderFormat,
                        restockCount);
                RestockNoteText = summary;
            }
            else
            {
                RestockNoteVisibility = Visibility.Collapsed;
            }

            //Configure update notice
            if (options.UpdateNotificationEnabled)
            {
                // Three outcomes: a newer server version shows the new version note, a null
                // version shows the connection error note, and an equal or older version hides
                // both.
                Action<System.Threading.Tasks.Task<Version>> showAlertAction = (task) =>
                {
                    // The continuation is scheduled through FromCurrentSynchronizationContext, so
                    // it runs on the thread that called Refresh, which must have a synchronization
                    // context or scheduling throws.
                    Version version = task.Result;
                    if (version != null &&
                        version.IsNewerThan(PersistenceContainer.UpdateNotifier.ClientVersion))
                    {
                        NewVersionNoteVisibility = Visibility.Visible;
                        ConnectionErrorNoteVisibility = Visibility.Collapsed;
                    }
                    else if (version == null)
                    {
                        NewVersionNoteVisibility = Visibility.Collapsed;
                        ConnectionErrorNoteVisibility = Visibility.Visible;
                    }
                    else
                    {
                        NewVersionNoteVisibility = Visibility.Collapsed;
                        ConnectionErrorNoteVisibility = Visibility.Collapsed;
                    }
                };
                //Runs this code asynchronously after the GetServerVersionAsync method has returned.
                //Note that the ContinueWith method is being used on the return value
                PersistenceContainer.UpdateNotifier.GetServerVersionAsync().ContinueWith(
                    showAlertAction,
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskContinuationOptions.None,
                    System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
                    );
            }

            //These note are only a transitional feature provided for ease of use.
            //Because the stored data won't change, it is OK to forgo subsequent checking.
            if (!_newPaymentPageEnabled)
            {
                // Queried only while the flag is false; once true it is not checked again, even if
                // every customer is later removed.
                _newPaymentPageEnabled = PersistenceContainer.Customer.HasCustomers();
            }
            if (!_viewTransactionsPageEnabled)
            {
                // Same latching as above: after the first true result, HasTransactions is not
                // queried again.
                _viewTransactionsPageEnabled = PersistenceContainer.Transaction.HasTransactions();
            }
        }
    }
}
