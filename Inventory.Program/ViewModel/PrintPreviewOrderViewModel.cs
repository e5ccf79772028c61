/*
 * Backs the order print preview. The constructor builds the export header from the order's
 * customer, if there is one, and from the company name. Print turns the order into a flow document
 * through OrderExporter and sends it to the printer the user picks. CustomizeFormat opens the
 * order template editor on the custom file or the bundled default. Finish only raises OnFinished,
 * while Cancel navigates back.
 */
using System;
using System.Windows.Input;
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.UI;
using KSMVVM.WPF;
using Inventory.Program.Extensions;
using System.Windows.Controls;
using Inventory.Common.CustomerInformation;
using Inventory.Common.TransactionInformation.Export;
using InterfaceResources = Inventory.Program.Resources.InterfaceResources;

namespace Inventory.Program.ViewModel
{
    public sealed class PrintPreviewOrderViewModel : NavigatableViewModelBase
    {
        /// <summary>
        /// Raised by the Finish command instead of navigating, so the subscriber decides what
        /// happens after the preview.
        /// </summary>
        public event EventHandler OnFinished;

        public PrintPreviewOrderViewModel(Order order, IAppNavigationService nav) : base(nav)
        {
            Order = order;

            // Without a customer id the customer name and number are left empty; both branches
            // read the company name from the stored primary options.
            if (order.HasCustomerId)
            {
                Customer customer = PersistenceContainer.Customer.GetCustomer(order.CustomerId);
                string customerName = customer.Name;
                string customerNumber = customer.Number;

                string companyName = PersistenceContainer.Options.GetPrimaryProgramOptions().CompanyName;

                ExportInfo = new OrderExportInfo(customerName, customerNumber, companyName);
            }
            else
            {
                string companyName = PersistenceContainer.Options.GetPrimaryProgramOptions().CompanyName;

                ExportInfo = new OrderExportInfo(string.Empty, string.Empty, companyName);
            }

            CustomizeFormat = new BasicCommand(DoCustomizeFormat);

            Print = new BasicCommand(DoPrint);

            Finish = new BasicCommand(
                () =>
                    {
                        OnFinished?.Invoke(this, EventArgs.Empty);
                    }
            );

            Cancel = new BasicCommand(
                () =>
                    {
                        Nav.GoBack();
                    }
            );
        }

        public ICommand CustomizeFormat { get; private set; }

        public ICommand Finish { get; private set; }

        public ICommand Print { get; private set; }

        public ICommand Cancel { get; private set; }

        public Order Order { get; private set; }

        public OrderExportInfo ExportInfo { get; private set; }

        private void DoCustomizeFormat()
        {
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();

            // Same choice as on the options page: a custom format is edited in place, otherwise
            // the bundled default is the source and the result goes to the user's program data
            // directory.
            if (options.IsUsingCustomOrderFormat)
            {
                Nav.Navigate<OrderTemplateEditorPage>(
                    () => new OrderTemplateEditorPage(options.InvoiceFormatFileName, options.InvoiceFormatFileName)
                );
            }
            else
            {
                Nav.Navigate<OrderTemplateEditorPage>(
                    () => new OrderTemplateEditorPage
                                ("Content\\Order Format.xaml",
                                    System.IO.Path.Combine(Utility.DirectoryHelper.UserProgramDataDirectory, "Order Format.xaml"))
                );
            }
        }

        private void DoPrint()
        {
            PrintDialog dialog = new PrintDialog();

            // ShowDialog returns a nullable bool; a false or null result ends the print before
            // anything is exported.
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            // Options are read at print time, so the file names in effect when Print runs are the
            // ones used.
            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            OrderExporter exporter = new OrderExporter(options.InvoiceFormatFileName, options.OrderSpilloverFileName);

            try
            {
                // The flow document is laid out for the page media size chosen in the dialog's
                // print ticket.
                PrintableFlowDocument printableDocument = new PrintableFlowDocument(exporter.ExportData(Order, ExportInfo),
                                                                                    dialog.PrintTicket.PageMediaSize);
                dialog.PrintDocument(printableDocument.DocumentPaginator, InterfaceResources.Common_PrintJobDescription);
            }
            catch (ImportExportException)
            {
                // Only ImportExportException is caught and sent to the error page; other
                // exceptions from exporting or printing propagate.
                Nav.GoToErrorPage(Resources.ErrorResources.OrderExportError);
            }
        }
    }
}
