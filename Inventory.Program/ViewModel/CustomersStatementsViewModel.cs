/*
 * Builds the customer statements screen. On construction it loads every customer whose account
 * balance is not zero into a grid of checkable rows, all checked. It sets the billing period to
 * start on the first of the current month and restores the sort order from the saved options.
 * PrintAll saves the chosen sort direction, then for each checked customer gathers the
 * transactions from the billing start up to now and renders them through the statement template.
 * When order printouts are on, each of that customer's orders is also rendered through the invoice
 * template, and everything goes to the printer as one document. PreviewStatement builds the same
 * statement for the selected row and opens a preview page instead. Both commands require a billing
 * start date, which GetAllTransactions depends on.
 */
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Export;
using Inventory.Common.TransactionInformation.Statement;
using Inventory.Program.Extensions;
using Inventory.Program.Resources;
using Inventory.UI;
using KSMVVM.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Inventory.Program.ViewModel
{
    public class CustomersStatementsViewModel : NavigatableViewModelBase
    {
        /// <summary>
        /// Visible only when the constructor finds no customer with a nonzero balance; it is not
        /// recomputed afterwards.
        /// </summary>
        private Visibility _balancesWarningVisibility;
        /// <summary>
        /// When true, DoPrintAll appends each customer's order invoices right after that customer's
        /// statement lines.
        /// </summary>
        private bool _includeOrderPrintouts;
        private CustomerGridItem _selectedCustomerItem;
        /// <summary>
        /// A null value disables both PrintAll and PreviewStatement through CanPrintAll and
        /// CanPrintIndividual.
        /// </summary>
        private DateTime? _startOfBilling;
        /// <summary>
        /// Starts from the persisted option; DoPrintAll writes it back, so the next instance opens
        /// with the last direction printed.
        /// </summary>
        private ListSortDirection _sortDirection;

        /// <summary>
        /// Lists every customer with a balance, all checked, with the billing period starting on
        /// the first of this month and the sort order last used.
        /// </summary>
        public CustomersStatementsViewModel(IAppNavigationService nav)
            : base(nav)
        {
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            _sortDirection = options.StatementSortDirection;
            // A day in the middle of any month gives midnight on the 1st of that same month and
            // year.
            _startOfBilling = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

            SortDirectionComboBoxSource = new List<SortDirectionItem>
            {
                new SortDirectionItem(ViewModelResources.CustomersStatements_Ascending, ListSortDirection.Ascending),
                new SortDirectionItem(ViewModelResources.CustomersStatements_Descending, ListSortDirection.Descending)
            };

            // Every page of 50 is flattened with SelectMany, so all pages the search yields are
            // scanned, not just the first.
            var searchOptions = new CustomerSearchOptions { SearchText = string.Empty, ItemsPerPage = 50, SearchBy = CustomerSearchBy.NameOrNumber };
            // The test is != 0, so negative balances stay in the list along with positive ones.
            Customers = PersistenceContainer.Customer.GetEnumerableForCustomerPages(searchOptions)
                .SelectMany(page => page)
                .Where(c => c.AccountBalance != 0)
                .Select(c => new CustomerGridItem(c))
                .ToList();
            // Computed once from the filtered list, which is never rebuilt.
            _balancesWarningVisibility = Customers.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            PrintAll = new BasicCommand(ExecutePrintAll, CanPrintAll);
            Cancel = new BasicCommand(() => Nav.GoBack());
            CustomizeTemplate = new BasicCommand(DoCustomizeTemplate);
            PreviewStatement = new BasicCommand(DoPrintIndividual, CanPrintIndividual);
        }

        #region Public Properties

        public DateTime? StartOfBillingPeriod
        {
            get { return _startOfBilling; }
            set
            {
                if (_startOfBilling != value)
                {
                    _startOfBilling = value;
                    OnPropertyChanged("StartOfBillingPeriod");
                }
            }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    OnPropertyChanged("SortDirection");
                }
            }
        }

        public ICollection<SortDirectionItem> SortDirectionComboBoxSource { get; private set; }

        /// <summary>
        /// Built once in the constructor; the IsChecked flag on each item decides which customers
        /// DoPrintAll processes.
        /// </summary>
        public ICollection<CustomerGridItem> Customers { get; private set; }

        public ICommand PrintAll { get; private set; }

        public ICommand Cancel { get; private set; }

        public ICommand CustomizeTemplate { get; private set; }

        public ICommand PreviewStatement { get; private set; }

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

        public bool IncludeOrderPrintouts
        {
            get { return _includeOrderPrintouts; }
            set
            {
                if (_includeOrderPrintouts != value)
                {
                    _includeOrderPrintouts = value;
                    OnPropertyChanged("IncludeOrderPrintouts");
                }
            }
        }

        /// <summary>
        /// The row PreviewStatement builds a statement for; null disables that command.
        /// </summary>
        public CustomerGridItem SelectedCustomer
        {
            get { return _selectedCustomerItem; }
            set
            {
                if (_selectedCustomerItem != value)
                {
                    _selectedCustomerItem = value;
                    OnPropertyChanged("SelectedCustomer");
                }
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Navigates to a page allowing the user to customize the statement's formatting.
        /// </summary>
        private void DoCustomizeTemplate()
        {
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            //Check which set of options are used
            if (options.IsUsingCustomStatementFormat)
            {
                // With a custom format, the same file name is passed as both arguments to the
                // editor.
                Nav.Navigate<StatementTemplateEditorPage>(() => new StatementTemplateEditorPage(
                                options.StatementFormatFileName,
                                options.StatementFormatFileName));
            }
            else
            {
                // With the default format, the editor gets the default template file name first
                // and a "Statement Format.xaml" path in the user program data directory second, so
                // the two arguments differ.
                Nav.Navigate<StatementTemplateEditorPage>(() => new StatementTemplateEditorPage(
                                PrimaryProgramOptions.Default.StatementFormatFileName,
                                Path.Combine(Utility.DirectoryHelper.UserProgramDataDirectory, "Statement Format.xaml")));
            }
        }

        private void DoPrintAll()
        {
            // The sort direction is saved before the print dialog opens, so it stays saved even if
            // printing is later cancelled.
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            options.StatementSortDirection = SortDirection;
            PersistenceContainer.Options.Save(options);

            // Lines from all statements and invoices collect here and are printed as one document
            // after the loop.
            List<String> linesToPrint = new List<String>();
            // SelectedCustomers reloads each checked customer from persistence, so the statement
            // uses the stored record rather than the grid's copied values.
            foreach (Customer customer in SelectedCustomers)
            {
                // Kept in a local so the order pass below reuses the same summaries instead of
                // querying again.
                ICollection<TransactionSummary> transactionSummaries = GetAllTransactions(customer);
                StatementInfo statement = new StatementInfo
                {
                    Customer = customer,
                    TransactionSummaries = transactionSummaries,
                    SortDirection = SortDirection,
                    CompanyName = options.CompanyName
                };
                try
                {
                    StatementExporter exporter = new StatementExporter(
                        options.StatementFormatFileName,
                        options.StatementSpilloverFileName);
                    linesToPrint.AddRange(exporter.ExportData(statement));
                }
                catch (ImportExportException)
                {
                    // Any export failure abandons the whole run; lines already gathered for
                    // earlier customers are not printed.
                    Nav.GoToErrorPage(ErrorResources.CustomersStatementsError);
                    return;
                }
                if (_includeOrderPrintouts)
                {
                    //Print bill
                    //Collect orders to print
                    var orders = from summary in transactionSummaries
                                 where summary.TransactionType == TransactionType.Order
                                 select PersistenceContainer.Transaction.GetOrder(summary.Id);
                    OrderExportInfo exportInfo = new OrderExportInfo(
                        customer.Name,
                        customer.Number,
                        options.CompanyName);
                    try
                    {
                        OrderExporter exporter = new OrderExporter(
                            options.InvoiceFormatFileName,
                            options.OrderSpilloverFileName);
                        // Invoice lines are appended in the order the summaries were returned.
                        foreach (Order order in orders)
                        {
                            foreach (String line in exporter.ExportData(order, exportInfo))
                            {
                                linesToPrint.Add(line);
                            }
                        }
                    }
                    catch (ImportExportException)
                    {
                        Nav.GoToErrorPage(ErrorResources.CustomersStatementsError);
                        return;
                    }
                }
            }
            //Print it
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns bool?, so both false and null count as cancel and discard all
            // gathered lines.
            if (printDialog.ShowDialog() != true)
            {
                return;
            }
            // The document is laid out for the paper size chosen in the dialog.
            PrintableFlowDocument doc = new PrintableFlowDocument(linesToPrint, printDialog.PrintTicket.PageMediaSize);
            // The job description holds the billing start and today's date; .Value depends on
            // CanPrintAll having required a billing date.
            printDialog.PrintDocument(doc.DocumentPaginator, string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ViewModelResources.CustomersStatements_PrintDescriptionFormat,
                StartOfBillingPeriod.Value.ToShortDateString(), DateTime.Now.ToShortDateString()));
        }

        /// <summary>
        /// Returns the list of selected customers
        /// </summary>
        private IEnumerable<Customer> SelectedCustomers
        {
            get
            {
                // The query is deferred, so every enumeration calls GetCustomer again for each
                // checked row.
                return from c in Customers
                       where c.IsChecked
                       select PersistenceContainer.Customer.GetCustomer(c.Id);
            }
        }

        /// <summary>
        /// Returns all transactions sufficient for statement generation
        /// </summary>
        private List<TransactionSummary> GetAllTransactions(Customer customer)
        {
            // .Value throws if StartOfBillingPeriod is null; CanPrintAll and CanPrintIndividual
            // both check the date.
            TransactionSearchOptions options = new TransactionSearchOptions
            {
                FromDate = StartOfBillingPeriod.Value, //Nullability was checked before we got here
                ToDate = DateTime.Now,
                ItemsPerPage = 20,
                CustomerId = customer.Id,
            };
            // The range runs from the billing start to this moment, and pages of 20 are
            // concatenated into one list.
            List<TransactionSummary> transactionSummaries = new List<TransactionSummary>();
            foreach (IEnumerable<TransactionSummary> page in
                PersistenceContainer.Transaction.GetEnumerableForPages(options))
            {
                transactionSummaries.AddRange(page);
            }
            return transactionSummaries;
        }

        #region Command properties

        private void ExecutePrintAll()
        {
            DoPrintAll();
        }

        /// <summary>
        /// The whole grid is scanned each time; one checked row is enough.
        /// </summary>
        private Boolean CanPrintAll()
        {
            //At least one checked
            //And start of billing has a value
            return Customers.Count(c => c.IsChecked) > 0
                && StartOfBillingPeriod != null;
        }

        private void DoPrintIndividual()
        {
            // Reloads the customer by id, so the preview reflects stored data rather than the grid
            // row.
            Customer customer = PersistenceContainer.Customer.GetCustomer(SelectedCustomer.Id);
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            // Built like the statements in DoPrintAll, but IncludeOrderPrintouts plays no part in
            // the preview.
            StatementInfo statement = new Common.TransactionInformation.Statement.StatementInfo
            {
                Customer = customer,
                TransactionSummaries = GetAllTransactions(customer),
                SortDirection = SortDirection,
                CompanyName = options.CompanyName
            };
            Nav.Navigate<CustomerStatementPreviewPage>(() => new CustomerStatementPreviewPage(statement));

        }

        private Boolean CanPrintIndividual()
        {
            return this.SelectedCustomer != null && StartOfBillingPeriod != null;
        }

        #endregion Command properties

        #region Helpers

        /// <summary>
        /// A wrapper around Customer adding checking status
        /// </summary>
        public sealed class CustomerGridItem : INotifyPropertyChanged
        {
            private Boolean _isChecked;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Copies Id, Name and Owes once, so later changes to the customer do not reach this
            /// row.
            /// </summary>
            public CustomerGridItem(Customer customer)
            {
                this.Id = customer.Id;
                this.Name = customer.Name;
                this.Owes = customer.Owes;
                //Defaults to true
                this.IsChecked = true;
            }

            #region Public Properties

            public Int64 Id { get; private set; }

            public String Name { get; private set; }

            public Decimal Owes { get; private set; }

            public Boolean IsChecked
            {
                get { return _isChecked; }
                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged("IsChecked");
                    }
                }
            }

            #endregion Public Properties

            /// <summary>
            /// Raises PropertyChanged only when a handler is attached, so the grid sees IsChecked
            /// changes.
            /// </summary>
            private void OnPropertyChanged(String name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// One entry of the sort combo box, pairing the display text with the direction it selects.
        /// </summary>
        public sealed class SortDirectionItem
        {
            public SortDirectionItem(string displayText, ListSortDirection direction)
            {
                Display = displayText;
                Direction = direction;
            }

            #region Public Properties

            public String Display { get; private set; }

            public ListSortDirection Direction { get; private set; }

            #endregion Public Properties
        }

        #endregion Helpers
    }
}
