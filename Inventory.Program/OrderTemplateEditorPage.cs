/*
 * Sets up the editor page for order (invoice) templates. The constructor adds menus that insert
 * placeholder text and two ready-made tables into the editor. The table builders construct WPF
 * flow-document tables filled with brace-wrapped placeholders and insert them at the editor's
 * position. SetTemplateFile records the saved destination as the invoice format in the persisted
 * program options. GeneratePreview joins the editor's current XAML with the order spillover file's
 * text and hands both to OrderExporter, which produces the preview.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Inventory.UI;
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Export;
using Inventory.Program.Resources;

namespace Inventory.Program
{
	public class OrderTemplateEditorPage : TemplateEditorPageBase
	{
		/// <summary>
		/// Wires the order-specific menus into the shared editor. The custom table entry is made
		/// visible and gets two submenu items, one for the item table and one for the totals table.
		/// Placeholder text entries are grouped into three submenus: totals, item fields and
		/// miscellaneous. Entries built from a type and a property name differ from those built
		/// from a resource string only in where their label comes from; both carry the placeholder
		/// token to insert.
		/// </summary>
		public OrderTemplateEditorPage (string xamlSourceFile, string xamlDestinationFile)
            : base (xamlSourceFile, xamlDestinationFile)
		{
			Title = InterfaceResources.OrderTemplateEditorPage_Title;

			MenuItem addItemMenu = new MenuItem () { Header = InterfaceResources.OrderTemplateEditorPage_AddTable_Item };
			addItemMenu.Click += (sender, e) => AddOrderItemTable ();

			MenuItem addTotalMenu = new MenuItem () { Header = InterfaceResources.OrderTemplateEditorPage_AddTable_Total };
			addTotalMenu.Click += (sender, e) => AddOrderTotalTable ();

			// The table entry is given children here, so selecting it opens a submenu instead of
			// acting on its own, unlike the statement page.
			mainEditor.CustomTableAddMenuItem.Visibility = Visibility.Visible;
			mainEditor.CustomTableAddMenuItem.Header = InterfaceResources.OrderTemplateEditorPage_AddTable;
			mainEditor.CustomTableAddMenuItem.Items.Add (addItemMenu);
			mainEditor.CustomTableAddMenuItem.Items.Add (addTotalMenu);

			MenuItem addTotalsMenu = new MenuItem () { Header = InterfaceResources.OrderTemplateEditorPage_AddText_Total };
			addTotalsMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.Subtotal), "{SUBTOTAL}"));
			addTotalsMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.OrderTemplateEditorPage_AddText_SubtotalItem, "{Subtotal_Item}"));
			addTotalsMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.OrderTemplateEditorPage_AddText_SubtotalLabor, "{Subtotal_Labor}"));
			addTotalsMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.Total), "{TOTAL}"));
			addTotalsMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.SalesTaxPercentage), "{SALESTAXPERCENTAGE}"));
			addTotalsMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.SalesTaxAmount), "{SALESTAXAMOUNT}"));
			// The "{FEES}" token is listed under Order.Shipping, so the fees placeholder takes its
			// label from the shipping property.
			addTotalsMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.Shipping), "{FEES}"));

			MenuItem addItemsMenu = new MenuItem () { Header = InterfaceResources.OrderTemplateEditorPage_AddText_Item };
			addItemsMenu.Items.Add (GenerateTextMenuItem (typeof (OrderItem), nameof (OrderItem.Name), "{ITEMNAME}"));
			addItemsMenu.Items.Add (GenerateTextMenuItem (typeof (OrderItem), nameof (OrderItem.Number), "{ITEMNUMBER}"));
			addItemsMenu.Items.Add (GenerateTextMenuItem (typeof (OrderItem), nameof (OrderItem.InvoiceQuantity), "{ITEMQTY}"));
			addItemsMenu.Items.Add (GenerateTextMenuItem (typeof (OrderItem), nameof (OrderItem.UnitPriceAfterDiscount), "{ITEMUNITPRICE}"));
			addItemsMenu.Items.Add (GenerateTextMenuItem (typeof (OrderItem), nameof (OrderItem.TotalPrice), "{ITEMPRICE}"));

			MenuItem addMiscMenu = new MenuItem () { Header = InterfaceResources.OrderTemplateEditorPage_AddText_Misc };
			addMiscMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.OrderTemplateEditorPage_AddText_CustomerName, "{CUSTOMERNAME}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.OrderTemplateEditorPage_AddText_CustomerNumber, "{CUSTOMERNUMBER}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.Number), "{NUMBER}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.DateCreated), "{DATE}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.Notes), "{NOTES}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (typeof (Order), nameof (Order.PaymentMethod), "{PAYMENTMETHOD}"));
			addMiscMenu.Items.Add (GenerateTextMenuItem (InterfaceResources.StatementTemplateEditorPage_Text_CompanyName, "{CompanyName}"));

			mainEditor.AddTextMenuItem (addTotalsMenu);
			mainEditor.AddTextMenuItem (addItemsMenu);
			mainEditor.AddTextMenuItem (addMiscMenu);
		}

		/// <summary>
		/// Reads the current options, changes only the invoice format path and saves the whole
		/// object back. Reading first keeps the other stored settings as they were.
		/// </summary>
		protected override void SetTemplateFile ()
		{
			PrimaryProgramOptions options = PersistenceContainer.Options.GetPrimaryProgramOptions ();
			options.InvoiceFormatFileName = DestinationFile;
			PersistenceContainer.Options.Save (options);
		}
		/// <summary>
		/// Reads the entire spillover file, then passes it with the editor contents serialized as
		/// XAML to OrderExporter. The path comes from PrimaryProgramOptions.Default, not from the
		/// options SetTemplateFile saves. StreamReader throws if the file is missing, and that
		/// exception is not caught here.
		/// </summary>
		protected override string GeneratePreview ()
		{
			string preview = string.Empty;

			using (StreamReader stream = new StreamReader (PrimaryProgramOptions.Default.OrderSpilloverFileName))
			{
				preview = stream.ReadToEnd ();
			}

			return OrderExporter.CreateFromStrings (mainEditor.All.AsFormattedString (DataFormats.Xaml), preview).GeneratePreviewData ();
		}

		/// <summary>
		/// Builds a three-column table with a header row (Name, Quantity, Price) and 20 identical
		/// placeholder rows, 21 rows in all. Each cell gets a black one-unit border before the
		/// table is inserted.
		/// </summary>
		private void AddOrderItemTable ()
		{
			Table createdTable = new Table ();
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());

			TableRow headerRow = new TableRow ();
			headerRow.Cells.Add (new TableCell (new Paragraph (new Run ("Name"))));
			headerRow.Cells.Add (new TableCell (new Paragraph (new Run ("Quantity"))));
			headerRow.Cells.Add (new TableCell (new Paragraph (new Run ("Price"))));

			TableRowGroup rowGroup = new TableRowGroup ();
			rowGroup.Rows.Add (headerRow);

			// The template gets a fixed 20 item rows; changing this count changes how many rows
			// the template contains.
			for (int i = 0; i < 20; i++)
			{
				TableRow row = new TableRow ();
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{ItemName}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{ItemQty}"))));
				row.Cells.Add (new TableCell (new Paragraph (new Run ("{ItemPrice}"))));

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
		/// <summary>
		/// Builds a two-column totals table of five label and placeholder rows. The 250-unit left
		/// padding pushes it toward the right side of the page.
		/// </summary>
		private void AddOrderTotalTable ()
		{
			Table createdTable = new Table ();
			createdTable.Padding = new Thickness (250d, 0, 0, 0);
			createdTable.Columns.Add (new TableColumn ());
			createdTable.Columns.Add (new TableColumn ());

			// Maps each row label to its placeholder. Labels come from property names except the
			// literal "Fees". Keys must be unique, because the collection initializer throws
			// ArgumentException on a duplicate key.
			var rows = new System.Collections.Generic.Dictionary<string, string>
			{
				{ nameof (Order.Subtotal), "{SUBTOTAL}" },
				{ nameof (Order.SalesTaxAmount), "{SALESTAXAMOUNT}" },
				{ nameof (Order.SalesTaxPercentage), "{SALESTAXPERCENTAGE}" },
				{ "Fees", "{FEES}" },
				{ nameof (Order.Total), "{TOTAL}" }
			};

			TableRowGroup rowGroup = new TableRowGroup ();

			foreach (var row in rows)
			{
				TableRow rowTemp = new TableRow ();

				// Right-aligning the label with 20 units of right padding keeps it close to, but
				// off, the value column's border.
				Paragraph titleParagraph = new Paragraph (new Run (row.Key));
				titleParagraph.TextAlignment = TextAlignment.Right;
				titleParagraph.Padding = new Thickness (0, 0, 20d, 0);

				rowTemp.Cells.Add (new TableCell (titleParagraph));
				rowTemp.Cells.Add (new TableCell (new Paragraph (new Run (row.Value))));

				rowGroup.Rows.Add (rowTemp);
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
