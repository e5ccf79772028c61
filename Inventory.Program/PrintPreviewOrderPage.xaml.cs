/*
 * Previews an order as an exported invoice and sends the user back once finished. On load it first
 * refuses stale data: a saved order whose stored last-modified time is newer than its own is
 * replaced by an error page. Otherwise it runs the order exporter with the configured invoice
 * format and spillover files, and it loads the first exported document as XAML into the preview
 * box. The model's OnFinished event is subscribed on load and unsubscribed on unload, and From
 * decides how far back to go.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Export;
using Inventory.Program.Resources;
using Inventory.Program.ViewModel;
using Inventory.UI;
using KSMVVM.WPF;
using NLog;

namespace Inventory.Program
{
    /// <summary>
    /// A page that allows a user to preview the Order.
    /// </summary>
    public partial class PrintPreviewOrderPage : BasePage
    {
        private PrintPreviewOrderViewModel _model;

        /// <summary>
        /// An enumeration of which page we came from.
        /// </summary>
        public enum SourcePage
        {
            /// <summary>
            /// We came from the order page.
            /// </summary>
            OrderPage,
            /// <summary>
            /// We came from the transactions page.
            /// </summary>
            TransactionsPage
        };

        /// <summary>
        /// Gets from which page we came.
        /// </summary>
        public SourcePage From { get; private set; }

        /// <summary>
        /// Creates a new PrintPreviewOrderPage.
        /// </summary>
        /// <param name="order">The order to print.</param>
        /// <param name="from">Which page preceded this page.</param>
        public PrintPreviewOrderPage(Order order, SourcePage from) : base(true)
        {
            InitializeComponent();
            _model = new PrintPreviewOrderViewModel(order, new PageNavigationService(this));
            DataContext = _model;
            From = from;
        }

        /// <inheritdoc />
        public override bool SupportsCommand(string name)
        {
            return name == "Print";
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs args)
        {
            _model.OnFinished += OnFinished;

            // Orders with Id 0 skip the staleness check entirely.
            if (_model.Order.Id != 0)
            {
                DateTime lastModified;
                try
                {
                    // A missing timestamp on either side counts as DateTime.MinValue. An order
                    // with no LastModified, set against any stored time, is treated as expired,
                    // while a stored null is never newer.
                    lastModified = PersistenceContainer.Transaction.GetTransactionLastModified(_model.Order.Id)
                        ?? DateTime.MinValue;
                }
                catch (ArgumentException)
                {
                    // Cleared before the page is replaced, so the replacement is not treated as
                    // discarding unsaved work.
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

            PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            try
            {
                OrderExporter exporter = new OrderExporter(options.InvoiceFormatFileName, 
                    options.OrderSpilloverFileName);
                // Only the first string of the export is previewed. It is turned into bytes with
                // the system default encoding and loaded into the whole document range as XAML.
                using (Stream stream = new MemoryStream(Encoding.Default.GetBytes(
                    exporter.ExportData(_model.Order, _model.ExportInfo).First())))
                {
                    PreviewTextBox.All().Load(stream, DataFormats.Xaml);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                // Exceptions other than ImportExportException show their own message, and a
                // spillover directory access error shows the export problem page. Any other
                // import/export error keeps the page but shows a plain-text notice and hides the
                // print button.
                ImportExportException caughtEx = ex as ImportExportException;
                if (caughtEx == null)
                {
                    ReplaceWith(new ErrorPage(this, ex.Message));
                    return;
                }
                else if (caughtEx.ExceptionType == ImportExportExceptionType.SpilloverDirectoryAccessError)
                {
                    ReplaceWith(new ErrorPage(this, ErrorResources.InvoiceExportProblem));
                    return;
                }
                else
                {
                    byte[] messageBytes = Encoding.Default.GetBytes(ErrorResources.InvoicePreviewDisabled);
                    Stream stream = new MemoryStream(messageBytes);
                    PreviewTextBox.All().Load(stream, DataFormats.Text);
                    printButton.Visibility = Visibility.Hidden;
                    return;
                }
            }
        }

        private void BasePage_Unloaded(object sender, RoutedEventArgs e)
        {
            _model.OnFinished -= OnFinished;
        }

        private void OnFinished(object sender, EventArgs e)
        {
            if (From == SourcePage.OrderPage)
            {
                // Coming from the order page, two steps back skip the order page as well. Coming
                // from the transactions page, one step returns there.
                NavigationService.GoBack();
                NavigationService.GoBack();
            }
            else if (From == SourcePage.TransactionsPage)
            {
                NavigationService.GoBack();
            }
        }
    }
}
