/*
 * Edits the template used when a statement has more transactions than the main statement format
 * can hold. SetTemplateFile saves the destination path as the statement spillover file name.
 * GeneratePreview combines the statement format file with the editor's current XAML in an
 * exporter. It fills a preview statement with alternating order and payment summaries, enough to
 * overflow the main format. It returns only the second, spillover part of the export. CheckFile
 * rejects content that supports zero transactions.
 */
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Statement;
using Inventory.UI;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Inventory.Program
{
    public sealed class StatementSpilloverTemplateEditorPage : StatementTemplateEditorPage
    {
        #region Constructors and Overrides
        public StatementSpilloverTemplateEditorPage(string xamlSourceFile, string xamlDestinationFile) : base(xamlSourceFile, xamlDestinationFile) { }

        protected override void SetTemplateFile()
        {
            // Only the statement spillover name changes before the loaded options are saved back.
            var options = PersistenceContainer.Options.GetPrimaryProgramOptions();
            options.StatementSpilloverFileName = DestinationFile;
            PersistenceContainer.Options.Save(options);
        }

        protected override string GeneratePreview()
        {
            var formatFileText = string.Empty;
            // The main format path is read from PrimaryProgramOptions.Default.
            using (var reader = new StreamReader(PrimaryProgramOptions.Default.StatementFormatFileName))
            {
                formatFileText = reader.ReadToEnd();
            }

            var spilloverFileText = mainEditor.All.AsFormattedString(DataFormats.Xaml);

            // Create the Formatter class using the format file.
            var formatter = StatementExporter.CreateFromStrings(formatFileText, spilloverFileText);

            // Generate preview statement
            var statementInfo = StatementExporter.GeneratePreviewStatement();

            // Remove the existing fake items and replace with catered items.
            statementInfo.TransactionSummaries.Clear();

            // The counts come from the same text the exporter was built from. A spillover count of
            // zero throws before any summaries are made.
            var formatFileItemCount = StatementExporter.SupportedTransactionCount(formatFileText);
            var spilloverItemCount = StatementExporter.SupportedTransactionCount(spilloverFileText);
            if (spilloverItemCount == 0)
            {
                throw new ApplicationException("Invalid spillover format file");
            }

            // Generate items until we break both the main and spillover file.
            var loopTarget = formatFileItemCount + spilloverItemCount;
            // The total is always at least one more than the main format supports, so some
            // summaries must spill over.
            for (var i = 0; i < loopTarget; i++)
            {
                // Alternate between invoices and payments
                decimal owed;
                decimal paid;
                TransactionType type;
                // Even indexes become orders owing 1.0 and odd indexes become payments of 1.0.
                // With an even count, owed and paid totals match, for example 3 and 3 for 6 items.
                if (i % 2 == 0)
                {
                    type = TransactionType.Order;
                    owed = 1.0M;
                    paid = 0.0M;
                }
                else
                {
                    type = TransactionType.Payment;
                    owed = 0.0M;
                    paid = 1.0M;
                }

                // Generate dates
                var previewDate = DateTime.Now.AddDays(-(loopTarget - i));

                // Dates run oldest first, ending one day before now. With loopTarget 6, i=0 is 6
                // days ago and i=5 is 1 day ago. CustomerId ties each summary to the preview
                // customer.
                var item = new TransactionSummary
                {
                    Id = i + 1,
                    DateCreated = previewDate,
                    CustomerId = statementInfo.Customer.Id,
                    TransactionType = type,
                    Owed = owed,
                    Paid = paid,
                };

                // Add the manipulated items to the statement that will be exported.
                statementInfo.TransactionSummaries.Add(item);
            }

            // Export the data and return the spillover file information only.
            var splitData = formatter.ExportData(statementInfo);
            // The export must split into exactly two parts for a preview to return. The last part
            // holds the spillover text.
            if (splitData.Count == 2)
            {
                return splitData.Last();
            }

            // Should never hit.
            throw new InvalidOperationException();
        }

        protected override bool CheckFile()
        {
            // This uses the same count as GeneratePreview, so editor content that passes this
            // check does not hit the zero-count exception in the preview.
            var invalid = StatementExporter.SupportedTransactionCount(mainEditor.All.AsFormattedString(DataFormats.Xaml)) == 0;
            if (invalid)
            {
                MessageBox.Show("INVALID FILE PLEASE FINISH THIS MESSAGE");
            }

            return !invalid;
        }
        #endregion
    }
}
