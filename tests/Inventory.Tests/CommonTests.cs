/*
 * Checks the shared library without a user interface: CSV import and export through
 * CsvInventoryFormat and the plug-in lookup, statement and order templates filled across pages,
 * order arithmetic, option notices and validation, inventory counts, and the update check against
 * a one-shot HTTP listener on the loopback address. Several tests first save through a Stores
 * object and then query the same stores, so they cover both the writing and the reading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using Inventory.Common.InventoryInformation;
using Inventory.Common.InventoryInformation.Check;
using Inventory.Common.InventoryInformation.Import;
using Inventory.Common.TransactionInformation;
using Inventory.Common.TransactionInformation.Export;
using Inventory.Common.TransactionInformation.Statement;
using Inventory.Common.Update;
using Xunit;

namespace Inventory.Tests
{
	public class CsvTests
	{
		/// <summary>
		/// Arguments come in pairs: a source field name, then an InventoryItem property name. An
		/// unknown property maps to null, and an odd count throws IndexOutOfRangeException.
		/// </summary>
		private static IDictionary<string, PropertyInfo> Map(params string[] fieldsAndProperties)
		{
			var map = new Dictionary<string, PropertyInfo>();
			for (var i = 0; i < fieldsAndProperties.Length; i += 2)
			{
				map[fieldsAndProperties[i]] = typeof(InventoryItem).GetProperty(fieldsAndProperties[i + 1]);
			}
			return map;
		}

		private static string WriteFile(string text)
		{
			var file = Path.Combine(Directory.CreateTempSubdirectory("csv").FullName, "items.csv");
			File.WriteAllText(file, text);
			return file;
		}

		[Fact]
		public void ImportsWithTheFirstRowAsHeader()
		{
			// The invariant culture makes 2.50 parse with a dot as the decimal separator; the
			// setting stays on this thread after the test.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			var document = new CsvInventoryFormat().GetImportDocument(WriteFile("Name,Item Number,Price,Colour\nWidget,W1,2.50,Red\n,N2,3,\"Blue, dark\"\n"));
			Assert.True(document.FirstRecordCanBeHeader);
			document.UseFirstRecordAsHeader();
			// The header Item Number becomes the field name ItemNumber, with its space removed.
			Assert.Equal(new[] { "Name", "ItemNumber", "Price", "Colour" }, document.Fields.Select(f => f.Name));

			var items = document.MapToItems(Map("Name", "Name", "ItemNumber", "Number", "Price", "UnitPrice")).ToList();
			Assert.Equal("Widget", items[0].Name);
			Assert.Equal(2.50M, items[0].UnitPrice);
			// Columns left out of the map are folded into Description as Field=value, and the
			// quoted value keeps its comma. The second row's Name is empty, and the test expects
			// the Number value N2 to take its place.
			Assert.Equal("Colour=Red", items[0].Description);
			Assert.Equal("N2", items[1].Name);
			Assert.Equal("Colour=Blue, dark", items[1].Description);

			// Rows shorter or longer than the header keep what they hold.
			var ragged = new CsvInventoryFormat().GetImportDocument(WriteFile("Name,Price\nWidget,2,Blue\nNut\n"));
			ragged.UseFirstRecordAsHeader();
			// The first data row's extra third value gets the default name for its index, Header2.
			Assert.Equal(new[] { "Name", "Price", "Header2" }, ragged.Fields.Select(f => f.Name));
			var raggedItems = ragged.MapToItems(Map("Name", "Name", "Price", "UnitPrice")).ToList();
			Assert.Equal("Header2=Blue", raggedItems[0].Description);
			Assert.Equal("Nut", raggedItems[1].Name);
			ragged.UseDefaultHeader();
			// Going back to the default header makes the header row a record again: two data rows
			// plus it make 3.
			Assert.Equal(3, ragged.Records.Count);
		}

		[Fact]
		public void ImportsAHeaderlessFileWithTheDefaultHeader()
		{
			var file = WriteFile("Oak Dowel,1.15,3,10\nNut,1,20,10\n");
			InventoryImportDocument document;
			// The file may be open in another program.
			using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				document = new CsvInventoryFormat().GetImportDocument(file);
			}
			document.UseFirstRecordAsHeader();
			// Undoing the header choice restores the names built from column indexes, Header0 to
			// Header3.
			document.UseDefaultHeader();
			Assert.Equal(new[] { "Header0", "Header1", "Header2", "Header3" }, document.Fields.Select(f => f.Name));
			var items = document.MapToItems(Map("Header0", "Name", "Header1", "UnitPrice", "Header2", "InventoryQuantity", "Header3", "LowStockQuantity")).ToList();
			Assert.Equal(new[] { "Oak Dowel", "Nut" }, items.Select(i => i.Name));
			// A map whose only target is Number is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => document.MapToItems(Map("Header1", "Number")));

			// Imported items track their quantities, so the low one is listed for restocking.
			var s = new Stores();
			foreach (var item in items)
			{
				s.Inventory.Save(item);
			}
			var restock = new ItemSearchOptions { SearchText = "", ItemsPerPage = 10, Include = InventoryIncludeSetting.OnlyRestock };
			// Oak Dowel has 3 in stock against a low-stock mark of 10 and Nut has 20 against 10,
			// so only the dowel is listed, showing 3.
			Assert.Equal(3, s.Inventory.GetItems(restock, 0).Single().DisplayQuantity);
		}

		[Fact]
		public void ExportsItemsIncludingOneWithoutACost()
		{
			var s = new Stores();
			s.Inventory.Save(new InventoryItem { Name = "Bolt, large", Number = "B1", Description = "say \"hi\"", Cost = 2 });
			s.Inventory.Save(new InventoryItem { Name = "Nut", Number = "N1" });
			var file = Path.Combine(s.Folder, "out.csv");

			var properties = new[] { "Name", "Number", "Description", "Cost" }.Select(p => typeof(InventoryItem).GetProperty(p)).ToList();
			new CsvInventoryFormat().DoExport(s.Inventory, file, properties);

			var lines = File.ReadAllLines(file);
			// A value with a comma is quoted, embedded quotes are doubled, and the cost 2 is
			// written without decimals.
			Assert.Equal("\"Bolt, large\",B1,\"say \"\"hi\"\"\",2", lines[0]);
			// The unset Description and the missing Cost each give an empty field, so the line
			// ends with two commas.
			Assert.Equal("Nut,N1,,", lines[1]);
		}

		[Fact]
		public void ExtensionFormatsFindsTheCsvFormatByFileName()
		{
			// The program's own folder holds the format plug-ins; here a folder with the library alone.
			var plugins = Directory.CreateTempSubdirectory("plugins").FullName;
			File.Copy(typeof(CsvInventoryFormat).Assembly.Location, Path.Combine(plugins, "Inventory.Common.dll"));
			using (var formats = new ExtensionFormats<IInventoryFormat>(plugins))
			{
				// The extension match ignores case and must be whole, so .cs does not match .csv.
				// Types are compared by full name, which holds whichever file the instance's type
				// was loaded from.
				Assert.Equal(typeof(CsvInventoryFormat).FullName, formats.GetInstanceForFileName("stock.CSV").GetType().FullName);
				Assert.Null(formats.GetInstanceForFileName("stock.txt"));
				Assert.Null(formats.GetInstanceForFileName("stock.cs"));
				Assert.StartsWith("csv Files (*.csv)|*.csv|", formats.FileDialogFilter);
			}
		}
	}

	public class ExportTests
	{
		private static string Template(string name)
		{
			return Path.Combine(AppContext.BaseDirectory, "Content", name + ".xaml");
		}

		[Fact]
		public void StatementFillsTheTemplatesAndSpillsOver()
		{
			var statement = StatementExporter.GeneratePreviewStatement();
			for (var i = 0; i < 18; i++)
			{
				// Eighteen extra summaries on consecutive days are more than the first page holds,
				// so a continuation page is needed.
				statement.TransactionSummaries.Add(new TransactionSummary { CustomerId = 1, DateCreated = new DateTime(2013, 1, 1).AddDays(i), Number = "T" + i, Owed = 1, TransactionType = TransactionType.Order });
			}

			var pages = new StatementExporter(Template("Statement Format"), Template("Statement Continued Format")).ExportData(statement).ToList();

			Assert.Equal(2, pages.Count);
			Assert.Contains("Test Customer #1", pages[0]);
			Assert.Contains("Street Address", pages[0]);
			// T13 lands on the second page, and no placeholder brace survives on either page.
			Assert.Contains("T13", pages[1]);
			Assert.DoesNotContain("{", pages[0] + pages[1]);
		}

		[Fact]
		public void OrderFillsTheTemplatesAndSpillsOver()
		{
			var order = OrderExporter.GeneratePreviewOrder();
			for (var i = 0; i < 20; i++)
			{
				order.Items.Add(new OrderItem { Id = 10 + i, Name = "Extra <" + i + ">", UnitPrice = 1, InvoiceQuantity = 1 });
			}

			var pages = new OrderExporter(Template("Order Format"), Template("Order Continued Format"))
				.ExportData(order, new OrderExportInfo("Acme {Ltd}", "C-7", "Talvilin Test")).ToList();

			Assert.Equal(2, pages.Count);
			// Braces in the customer name come out as square brackets, so no brace remains
			// anywhere in the output.
			Assert.Contains("Acme [Ltd]", pages[0]);
			Assert.Contains("Talvilin Test", pages[0]);
			Assert.Contains("Invoice001", pages[0]);
			// The Order Format template fits 15 item rows, as SupportedItemCount confirms below.
			// Extra <12> is the last row on the first page and Extra <13> opens the continuation,
			// with angle brackets escaped.
			Assert.Contains("Extra &lt;12&gt;", pages[0]);
			Assert.Contains("Extra &lt;13&gt;", pages[1]);
			Assert.Contains(order.Total.ToFormattedCurrencyString(CultureInfo.CurrentCulture), pages[0]);
			Assert.DoesNotContain("{", pages[0] + pages[1]);
			Assert.Equal(15, OrderExporter.SupportedItemCount(File.ReadAllText(Template("Order Format"))));
		}

		[Fact]
		public void TemplatesMissingARequiredFieldThrow()
		{
			// The item fields are present but {TOTAL} is not; a missing single field is reported
			// with RequiredRepeatedFieldAbsent false.
			var order = OrderExporter.CreateFromStrings("<Section><Paragraph>{ITEMNAME}{ITEMQTY}{ITEMPRICE}{ITEMNAME}{ITEMQTY}{ITEMPRICE}</Paragraph></Section>", string.Empty);
			var missingTotal = Assert.Throws<ImportExportException>(() => order.GeneratePreviewData());
			Assert.Equal("{TOTAL}", missingTotal.FieldText);
			Assert.False(missingTotal.RequiredRepeatedFieldAbsent);

			var statementFile = Path.GetTempFileName();
			// Here the repeated transaction fields lack {TransactionBalance}, which is reported
			// with RequiredRepeatedFieldAbsent true.
			File.WriteAllText(statementFile, "<Section><Paragraph>{PreviousBalance}{Total}{TransactionDate}{TransactionPaid}{TransactionOwed}{TransactionDate}{TransactionPaid}{TransactionOwed}</Paragraph></Section>");
			var missingBalance = Assert.Throws<ImportExportException>(() => new StatementExporter(statementFile, null).GeneratePreviewData());
			Assert.Equal("{TransactionBalance}", missingBalance.FieldText);
			Assert.True(missingBalance.RequiredRepeatedFieldAbsent);

			var statement = StatementExporter.GeneratePreviewStatement();
			for (var i = 0; i < 18; i++)
			{
				statement.TransactionSummaries.Add(new TransactionSummary { CustomerId = 1, DateCreated = new DateTime(2013, 1, 1).AddDays(i), Number = "T" + i, Owed = 1 });
			}
			var noRows = StatementExporter.CreateFromStrings(File.ReadAllText(Template("Statement Format")), "<Section><Paragraph>{TransactionDate}</Paragraph></Section>");
			// A continuation template holding only {TransactionDate} gets past construction. It
			// fails once eighteen rows bring it into use, reporting {TransactionPaid}.
			Assert.Equal("{TransactionPaid}", Assert.Throws<ImportExportException>(() => noRows.ExportData(statement)).FieldText);

			// A template path that does not exist is reported as a FileInput error, not as a
			// missing field.
			var missingFile = Assert.Throws<ImportExportException>(() => new OrderExporter(Template("none"), null).GeneratePreviewData());
			Assert.Equal(ImportExportExceptionType.FileInput, missingFile.ExceptionType);
		}
	}

	public class OrderRuleTests
	{
		[Fact]
		public void TotalsApplyTaxExemptionsRoundingAndShipping()
		{
			// Taxed is 3 × 10 less 10 % = 27 and Exempt is 5.555, so the subtotal 32.555 rounds up
			// to 32.56. Tax is 7 % of the taxed 27 only, 1.89, and the total is 32.56 + 1.89 +
			// 2.50 shipping = 36.95. The labor subtotal 5.555 rounds up to 5.56.
			var order = new Order(0.07M, RoundingType.RoundUp, false) { Shipping = 2.5M };
			order.Items.Add(new OrderItem { Name = "Taxed", UnitPrice = 10, InvoiceQuantity = 3, DiscountRate = 0.1M });
			order.Items.Add(new OrderItem { Name = "Exempt", UnitPrice = 5.555M, InvoiceQuantity = 1, IsTaxExempt = true, Category = ItemCategory.Labor });

			Assert.Equal(32.56M, order.Subtotal);
			Assert.Equal(1.89M, order.SalesTaxAmount);
			Assert.Equal(36.95M, order.Total);
			Assert.Equal(5.56M, order.SubtotalFor(ItemCategory.Labor));
		}

		[Fact]
		public void ChangingRoundingRecomputesTheSubtotal()
		{
			var order = new Order(0, RoundingType.RoundUp, false);
			order.Items.Add(new OrderItem { Name = "Odd", UnitPrice = 1.004M, InvoiceQuantity = 1 });
			order.Items.Add(new OrderItem { Name = "Odd", UnitPrice = 1.004M, InvoiceQuantity = 1 });
			// Summing first gives 1.004 + 1.004 = 2.008, rounded up to 2.01.
			Assert.Equal(2.01M, order.Subtotal);

			// Rounding each line first gives 1.01 twice, 2.02. Rounding down then gives 1.00
			// twice, 2.00, and with no tax the total matches it.
			order.RoundItemTotals = true;
			Assert.Equal(2.02M, order.Subtotal);

			order.RoundingType = RoundingType.RoundDown;
			Assert.Equal(2.00M, order.Subtotal);
			Assert.Equal(2.00M, order.Total);
		}

		[Fact]
		public void EnablingAllWarningsTellsBoundViews()
		{
			var options = new WpfInterfaceOptions { ShowItemNumberWarning = false };
			var changed = new List<string>();
			options.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			options.EnableAllWarnings();
			Assert.True(options.AllWarningsAreEnabled);
			// ShowItemNumberWarning is the one that was set false. Its notice comes first, then
			// the one for AllWarningsAreEnabled.
			Assert.Equal(new[] { "ShowItemNumberWarning", "AllWarningsAreEnabled" }, changed);
		}

		[Fact]
		public void IncrementNumberKeepsPrefixAndWidth()
		{
			// The trailing digits go up by one with their zero-padded width kept, 0099 to 0100.
			// Surrounding spaces are dropped and the width can grow, 9 to 10. Text without digits
			// comes back unchanged.
			Assert.Equal("INV-0100", Transaction.IncrementNumber("INV-0099"));
			Assert.Equal("A10", Transaction.IncrementNumber(" A9 "));
			Assert.Equal("none", Transaction.IncrementNumber("none"));
		}

		[Fact]
		public void ValidationFindsAnEmptyNameAndValidateThrows()
		{
			var item = new InventoryItem { Name = "" };
			Assert.False(item.IsValid());
			// The indexer gives one property's error text: not empty for the blank Name, empty for
			// the valid Number.
			Assert.NotEmpty(item["Name"]);
			Assert.Empty(item["Number"]);
			Assert.Throws<ValidationException>(() => item.Validate());

			item.Name = "Bolt";
			item.UseCostPlusMarkupAsUnitPrice = true;
			// With cost-plus-markup pricing turned on, a MarkupPercentage of 2 is rejected.
			item.MarkupPercentage = 2;
			Assert.False(item.IsValid());
			Assert.NotEmpty(item["MarkupPercentage"]);

			var options = PrimaryProgramOptions.Default;
			Assert.True(options.IsValid());
			// Zero items per page makes the options invalid, and a blank new Order is invalid too.
			options.SearchItemsPerPage = 0;
			Assert.False(options.IsValid());
			Assert.False(new Order().IsValid());
		}
	}

	public class InventoryCheckTests
	{
		[Fact]
		public void ReportsCountedAndUncountedDifferences()
		{
			var s = new Stores();
			var counted = new InventoryItem { Name = "Counted", Number = "1", TrackInventoryQuantity = true, InventoryQuantity = 5 };
			var same = new InventoryItem { Name = "Same", Number = "2", TrackInventoryQuantity = true, InventoryQuantity = 4 };
			var uncounted = new InventoryItem { Name = "Uncounted", Number = "3", TrackInventoryQuantity = true, InventoryQuantity = 7 };
			foreach (var item in new[] { counted, same, uncounted })
			{
				s.Inventory.Save(item);
			}

			var check = new InventoryCheck(s.Inventory);
			// Counted goes from 5 to 2 and differs, Same stays at 4 and matches. Uncounted has no
			// entry, and a full check takes it as 0 against 7.
			check.InputQuantities[counted.Id] = 2;
			check.InputQuantities[same.Id] = 4;
			var full = check.GenerateDiscrepancies().ToDictionary(d => d.Name, d => d.EnteredQuantity);
			Assert.Equal(new Dictionary<string, long> { { "Counted", 2 }, { "Uncounted", 0 } }, full);

			// A partial check skips items without an entry, leaving only Counted.
			check.IsPartialCheck = true;
			Assert.Equal("Counted", check.GenerateDiscrepancies().Single().Name);

			// An entry for an Id that no item has makes GenerateDiscrepancies throw
			// ItemNotFoundException.
			check.InputQuantities[999] = 1;
			Assert.Throws<ItemNotFoundException>(() => check.GenerateDiscrepancies());
		}
	}

	public class UpdateNotifierTests
	{
		/// <summary>Answers one request on 127.0.0.1 with the given version document.</summary>
		private static Task ServeOnce(TcpListener listener, string body)
		{
			// Takes one connection, reads up to 4096 bytes of the request once without parsing it,
			// and writes a fixed 200 reply. Content-Length uses body.Length, which equals the byte
			// count because the body is ASCII.
			return Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				{
					var buffer = new byte[4096];
					stream.Read(buffer, 0, buffer.Length);
					var response = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
					stream.Write(Encoding.ASCII.GetBytes(response));
				}
			});
		}

		[Fact]
		public async Task ReadsTheServerVersionOrNullWhenNothingAnswers()
		{
			// Port 0 lets the system pick a free port, read back from LocalEndpoint.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			var serve = ServeOnce(listener, "<version>2.1</version>");

			var notifier = new UpdateNotifier(new Uri("http://127.0.0.1:" + port + "/version"), new Version(1, 0));
			Assert.Equal(new Version(2, 1), await notifier.GetServerVersionAsync());
			await serve;
			listener.Stop();

			var nobody = new UpdateNotifier(new Uri("http://127.0.0.1:" + port + "/version"), new Version(1, 0));
			// The listener is stopped, so the connection is refused and GetServerVersion returns
			// null instead of throwing.
			Assert.Null(nobody.GetServerVersion());
		}

		[Fact]
		public async Task RefreshedOptionsReplaceABadProxy()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			var options = new PrimaryProgramOptions { UseProxyServer = true, ProxyAddress = "not a host", ProxyPort = 1 };
			var notifier = new UpdateNotifier(new Uri("http://127.0.0.1:" + port + "/version"), new Version(1, 0), options);
			// A proxy address that is not a host makes the check fail with null. Serving starts
			// only after this call, so the one accepted connection belongs to the direct request.
			Assert.Null(notifier.GetServerVersion());

			var serve = ServeOnce(listener, "<version>3.0</version>");
			options.UseProxyServer = false;
			// The changed options take effect through RefreshProgramOptions; with the proxy off,
			// the request reaches the listener directly.
			notifier.RefreshProgramOptions(options);
			Assert.Equal(new Version(3, 0), notifier.GetServerVersion());
			await serve;
			listener.Stop();
		}
	}
}
