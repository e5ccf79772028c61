/*
 * Previews one customer's statement: the view model holds the statement, and on load each page the
 * exporter renders is read as XAML and appended to the document. A template error is logged, and
 * the page replaces itself with an error page, so going back skips the failed preview.
 */
namespace Inventory.Program
{
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Documents;
    using Common;
    using Common.TransactionInformation.Statement;
    using KSMVVM.WPF;
    using NLog;
    using Resources;
    using ViewModel;

    /// <summary>
    /// Shows the pages the statement template makes of one customer's statement, one after the
    /// other.
    /// </summary>
    public partial class CustomerStatementPreviewPage : BasePage
    {
        private CustomerStatementPreviewViewModel _model;

        public CustomerStatementPreviewPage(StatementInfo statement)
        {
            this.InitializeComponent();

            this._model = new CustomerStatementPreviewViewModel(new PageNavigationService(this), statement);
            this.DataContext = this._model;
            // The no-transactions label shows only when the statement has no transactions.
            this.noTransactionsLabel.Visibility = this._model.HasTransactions ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            var document = this.previewTextBox.Document;
            // Cleared first so that a repeated Loaded does not append the pages twice.
            document.Blocks.Clear();
            try
            {
                var exporter = new StatementExporter(options.StatementFormatFileName, options.StatementSpilloverFileName);
                foreach (var page in exporter.ExportData(this._model.Statement))
                {
                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(page)))
                    {
                        // An empty range at the document's end makes each page follow the pages
                        // loaded before it.
                        new TextRange(document.ContentEnd, document.ContentEnd).Load(stream, DataFormats.Xaml);
                    }
                }
            }
            catch (ImportExportException exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
                this.ReplaceWith(new ErrorPage(this, ErrorResources.StatementPreviewDisabled));
            }
        }
    }
}
