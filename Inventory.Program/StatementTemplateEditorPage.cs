/*
 * Sets up the editor page for statement templates. The constructor makes the custom table entry
 * insert a statement table directly and adds menus of transaction, customer and summary
 * placeholders. AddStatementTable builds a bordered five-column table with a previous-balance row
 * and ten transaction rows. SetTemplateFile saves the destination as the statement format in the
 * persisted options. GeneratePreview combines the editor's XAML with the statement spillover file
 * through StatementExporter.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Inventory.UI;
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Statement;
using Inventory.Common.CustomerInformation;
using Inventory.Program.Resources;

namespace Inventory.Program
{
    public class StatementTemplateEditorPage : TemplateEditorPageBase
    {
        public StatementTemplateEditorPage (string xamlSourceFile, string xamlDestinationFile)
            : base (xamlSourceFile, xamlDestinationFile)
        {
			Title = InterfaceResources.StatementTemplateEditorPage_Title;

			// Unlike the order page, this entry gets no submenu, so its Click event inserts the
			// statement table directly.
			mainEditor.CustomTableAddMenuItem.Header = InterfaceResources.StatementTemplateEditorPage_AddTextMenuItem;
			mainEditor.CustomTableAddMenuItem.Visibility = Visibility.Visible;
			mainEditor.CustomTableAddMenuItem.Click += (sender, e) => AddStatementTable ();

			MenuItem addTransactionMenu = new MenuItem () { Header = InterfaceResources.StatementTemplateEditorPage_Text_Transaction };
			addTransactionMenu.Items.Add (GenerateTextMenuItem (typeof (TransactionSummary), nameof (TransactionSummary.Number), "{TransactionNumber}"));
			addTransactionMenu.Items.Add (GenerateTextMenuItem (typeof (TransactionSummary), nameof (TransactionSummary.DateCreated), "{TransactionDate}"));
			addTransactionMenu.Items.Add (GenerateTextMenuItem (typeof (TransactionSummary), nameof (TransactionSummary.Paid), "{TransactionPaid}"));
			addTransactionMenu.Items.Add (GenerateTextMenuItem (typeof (TransactionSummary), nameof (TransactionSummary.Owed), "{TransactionOwed}"));
			addTransactionMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.StatementTemplateEditorPage_Text_Balance, "{TransactionBalance}"));

			MenuItem addCustomerMenu = new MenuItem () { Header = InterfaceResources.StatementTemplateEditorPage_Text_Customer };
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (Customer), nameof (Customer.Name), "{CustomerName}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (Customer), nameof (Customer.Number), "{CustomerNumber}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (CustomerAddress), nameof (CustomerAddress.StreetAddress), "{CustomerAddressStreet}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (CustomerAddress), nameof (CustomerAddress.City), "{CustomerAddressCity}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (CustomerAddress), nameof (CustomerAddress.Entity), "{CustomerAddressEntity}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (CustomerAddress), nameof (CustomerAddress.Country), "{CustomerAddressCountry}"));
			addCustomerMenu.Items.Add (GenerateTextMenuItem (typeof (CustomerAddress), nameof (CustomerAddress.PostalCode), "{CustomerAddressPostalCode}"));

			mainEditor.AddTextMenuItem (addTransactionMenu);
			mainEditor.AddTextMenuItem (addCustomerMenu);
			// These three placeholders go straight into the text menu, not into a submenu.
			mainEditor.AddTextMenuItem (GenerateTextMenuItem (InterfaceResources.StatementTemplateEditorPage_Text_CompanyName, "{CompanyName}"));
			mainEditor.AddTextMenuItem (GenerateTextMenuItem (InterfaceResources.StatementTemplateEditorPage_Text_PrevBalance, "{PreviousBalance}"));
			mainEditor.AddTextMenuItem (GenerateTextMenuItem (InterfaceResources.StatementTemplateEditorPage_Text_Total, "{Total}"));
        }

        /// <summary>
        /// Follows the same read, change, save order as the order page, but writes
        /// StatementFormatFileName, leaving the other stored options unchanged.
        /// </summary>
        protected override void SetTemplateFile ()
        {
			PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions ();
			options.StatementFormatFileName = DestinationFile;
			PersistenceContainer.Options.Save (options);
        }
		/// <summary>
		/// The spillover path comes from PrimaryProgramOptions.Default. A missing file makes
		/// StreamReader throw before any preview is built.
		/// </summary>
		protected override string GeneratePreview ()
		{
			string preview = string.Empty;

			using (StreamReader stream = new StreamReader (PrimaryProgramOptions.Default.StatementSpilloverFileName))
			{
				preview = stream.ReadToEnd ();
			}

			return StatementExporter.CreateFromStrings (mainEditor.All.AsFormattedString (DataFormats.Xaml), preview).GeneratePreviewData ();
		}

		/// <summary>
		/// Creates five columns: date, number, owed, paid and balance. It then adds a bold centered
		/// header row, one previous-balance row and ten transaction rows, 12 rows in all, each
		/// bordered.
		/// </summary>
		private void AddStatementTable ()
		{
			Table createdTable = new Table ();

			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());

			TableRow headerRow = new TableRow ();

			// Local helper so every header cell gets the same bold run and center alignment.
			Func<string, TableCell> CreateHeaderCell = (headerText) =>
				{
					Paragraph paragraph = new Paragraph (new Run (headerText) { FontWeight = FontWeights.Bold });
					paragraph.TextAlignment = TextAlignment.Center;

					return new TableCell (paragraph);
				};

			headerRow.Cells.Add (CreateHeaderCell ("Date"));
			// Headers built with nameof produce the bare property names "Number", "Owed" and
			// "Paid".
			headerRow.Cells.Add (CreateHeaderCell (nameof (TransactionSummary.Number)));
			headerRow.Cells.Add (CreateHeaderCell (nameof (TransactionSummary.Owed)));
			headerRow.Cells.Add (CreateHeaderCell (nameof (TransactionSummary.Paid)));
			headerRow.Cells.Add (CreateHeaderCell ("Balance"));

			TableRowGroup rowGroup = new TableRowGroup ();
			rowGroup.Rows.Add (headerRow);

			// Only the third cell, under the Owed header, holds {PreviousBalance}. The other four
			// are empty cells that still receive borders below.
			TableRow prevTransactionsRow = new TableRow ();
			prevTransactionsRow.Cells.Add (new TableCell ());
			prevTransactionsRow.Cells.Add (new TableCell ());
			prevTransactionsRow.Cells.Add (new TableCell (new Paragraph (new Run ("{PreviousBalance}"))));
			prevTransactionsRow.Cells.Add (new TableCell ());
			prevTransactionsRow.Cells.Add (new TableCell ());

			rowGroup.Rows.Add (prevTransactionsRow);

			// A fixed ten transaction rows; changing this changes the row count of the inserted
			// template.
			for (int i = 0; i < 10; i++)
			{
				TableRow row = new TableRow ();
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{TransactionDate}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{TransactionNumber}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{TransactionOwed}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{TransactionPaid}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{TransactionBalance}"))));

				rowGroup.Rows.Add (row);
			}

			createdTable.RowGroups.Add (rowGroup);

			// Style the new table.

			foreach (TableRow row in createdTable.RowGroups[0].Rows)
			{
				foreach (TableCell cell in row.Cells)
				{
					cell.BorderBrush = Brushes.Black;
					cell.BorderThickness = new Thickness (1, 1, 1, 1);
				}
			}

			// Add the new table to the Text Editor.

			mainEditor.InsertTable (createdTable);
		}
    }
}
