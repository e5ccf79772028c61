/*
 * Edits the template used when an order has more items than the main invoice format can hold.
 * SetTemplateFile stores the page's destination path as the spillover file name in the saved
 * program options. GeneratePreview reads the invoice format file and the editor's current XAML,
 * and builds an exporter from both. It fills a preview order with numbered items and returns only
 * the second, spillover part of the export. CheckFile rejects editor content that supports zero
 * items.
 */
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Export;
using Inventory.UI;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Inventory.Program
{
    public sealed class OrderSpilloverTemplateEditorPage : OrderTemplateEditorPage
    {
        #region Constructors and Overrides
        public OrderSpilloverTemplateEditorPage(string xamlSourceFile, string xamlDestinationFile) : base(xamlSourceFile, xamlDestinationFile) { }

        protected override void SetTemplateFile()
        {
            // The options are loaded, changed only in the spillover file name, and saved back, so
            // other settings keep their stored values.
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            options.OrderSpilloverFileName = DestinationFile;
            PersistenceContainer.Options.Save(options);
        }

        protected override string GeneratePreview()
        {
            var formatFileText = string.Empty;
            // The main format path comes from PrimaryProgramOptions.Default, not from the options
            // that SetTemplateFile loads and saves.
            using (var reader = new StreamReader(PrimaryProgramOptions.Default.InvoiceFormatFileName))
            {
                formatFileText = reader.ReadToEnd();
            }

            // Unsaved editor content is used, so the preview shows the current edits.
            var spilloverFileText = mainEditor.All.AsFormattedString(DataFormats.Xaml);

            // Create the Formatter class using the format file.
            var formatter = OrderExporter.CreateFromStrings(formatFileText, spilloverFileText);

            // Generate preview order and export info
            var previewOrder = OrderExporter.GeneratePreviewOrder();
            var previewOrderExportInfo = OrderExporter.GeneratePreviewOrderExportInfo();

            // Remove the existing fake items and replace with catered items.
            previewOrder.Items.Clear();

            // The spillover count is checked before any items are built, so a template that
            // supports no items fails at once.
            var formatFileItemCount = OrderExporter.SupportedItemCount(formatFileText);
            var spilloverItemCount = OrderExporter.SupportedItemCount(spilloverFileText);
            if (spilloverItemCount == 0)
            {
                throw new ApplicationException("Invalid spillover format file");
            }

            // Generate items until we break both the main and spillover file.
            var loopTarget = formatFileItemCount + spilloverItemCount;
            // Because the spillover count is at least one, the total always exceeds the main
            // format's capacity. For example, 10 main plus 5 spillover gives 15 items with Ids 1
            // to 15.
            for (var i = 0; i < loopTarget; i++)
            {
                // Every item costs 1.50 with quantity 1. The number in the name is formatted with
                // the current culture.
                var item = new OrderItem()
                {
                    Id = i + 1,
                    Name = "Item #" + (i + 1).ToString(CultureInfo.CurrentCulture),
                    UnitPrice = 1.50M,
                    InvoiceQuantity = 1,
                };

                // Add the manipulated items to the order that will be exported.
                previewOrder.Items.Add(item);
            }

            // Export the data and return the spillover file information only.
            var splitData = formatter.ExportData(previewOrder, previewOrderExportInfo);
            // A preview is returned only when the export splits into exactly two parts. The last
            // part is the spillover text.
            if (splitData.Count == 2)
            {
                return splitData.Last();
            }

            // Should never hit.
            throw new InvalidOperationException();
        }

        protected override bool CheckFile()
        {
            // This uses the same text and count as GeneratePreview, so content that passes here
            // does not hit the zero-count exception there.
            var invalid = OrderExporter.SupportedItemCount(mainEditor.All.AsFormattedString(DataFormats.Xaml)) == 0;
            if (invalid)
            {
                MessageBox.Show("INVALID FILE PLEASE FINISH THIS MESSAGE");
            }

            return !invalid;
        }
        #endregion
    }
}
