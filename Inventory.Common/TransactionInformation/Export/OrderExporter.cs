using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using Inventory.Common.Extensions;

namespace Inventory.Common.TransactionInformation.Export
{
	/// <summary>
	/// Fills order templates by replacing {}-style placeholders with order, customer and
	/// per-item values, returning one string per page: the first page, then spillover pages for
	/// the items that don't fit. Placeholders are matched ignoring case.
	/// </summary>
	public sealed class OrderExporter
	{
		private const string DateFormat = "MM/dd/yyyy";

		private const string ItemName = "{ITEMNAME}";
		private const string ItemNumber = "{ITEMNUMBER}";
		private const string ItemQuantity = "{ITEMQTY}";
		private const string ItemUnitPrice = "{ITEMUNITPRICE}";
		private const string ItemPrice = "{ITEMPRICE}";
		private const string Total = "{TOTAL}";

		/// <summary>
		/// Every item row holds these; their smallest count is the number of rows a template has.
		/// </summary>
		private static readonly ICollection<string> RequiredItemFields = new List<string> { ItemName, ItemQuantity, ItemPrice };

		private static readonly IDictionary<string, Func<OrderItem, string>> ItemFields = new Dictionary<string, Func<OrderItem, string>>
		{
			{ ItemName, i => i.Name },
			{ ItemNumber, i => i.Number },
			{ ItemQuantity, i => i.InvoiceQuantity.ToString(CultureInfo.CurrentCulture) },
			{ ItemUnitPrice, i => i.UnitPriceAfterDiscount.ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
			{ ItemPrice, i => i.TotalPrice.ToFormattedCurrencyString(CultureInfo.CurrentCulture) }
		};

		public OrderExporter(string formatFileName, string spilloverFileName)
		{
			FormatFileName = formatFileName;
			SpilloverFormatFileName = spilloverFileName;
		}

		public string FormatFileName { get; private set; }
		public string SpilloverFormatFileName { get; private set; }

		/// <summary>
		/// Without a spillover file every item goes on one page built from the main template.
		/// {TOTAL} is required on the first page, the item row fields on every page that has items.
		/// </summary>
		public ICollection<string> ExportData(Order order, OrderExportInfo exportInfo)
		{
			if (order == null)
				throw new ImportExportException(ImportExportExceptionType.Data, new ArgumentNullException("order"));

			var inputFormat = string.Empty;
			var spilloverContent = string.Empty;
			try
			{
				using (var reader = new StreamReader(this.FormatFileName))
				{
					inputFormat = reader.ReadToEnd();
				}
			}
			catch (Exception e)
			{
				throw new ImportExportException(ImportExportExceptionType.FileInput, e);
			}

			if (!string.IsNullOrEmpty(this.SpilloverFormatFileName))
			{
				try
				{
					using (var reader = new StreamReader(this.SpilloverFormatFileName))
					{
						spilloverContent = reader.ReadToEnd();
					}
				}
				catch (Exception e) when (e is UnauthorizedAccessException || e is DirectoryNotFoundException)
				{
					throw new ImportExportException(ImportExportExceptionType.SpilloverDirectoryAccessError, e);
				}
				catch (Exception e)
				{
					throw new ImportExportException(ImportExportExceptionType.FileInput, e);
				}
			}

			var items = order.Items.ToList();
			var pages = new List<List<OrderItem>>();
			if (!string.IsNullOrEmpty(this.SpilloverFormatFileName))
			{
				// Example: 12 items with a first page of 5 rows and a spillover page of 3 give pages
				// of 5, 3, 3 and 1.
				var firstPageCount = SupportedItemCount(inputFormat);
				var spilloverPageCount = SupportedItemCount(spilloverContent);
				pages.Add(items.Take(firstPageCount).ToList());
				var done = firstPageCount;
				while (done < items.Count)
				{
					if (spilloverPageCount == 0)
					{
						throw ImportExportException.RequiredRepeatedFieldNotPresent(ItemName);
					}
					pages.Add(items.Skip(done).Take(spilloverPageCount).ToList());
					done += spilloverPageCount;
				}
			}
			else
			{
				pages.Add(items);
			}

			var orderFields = new Dictionary<string, string>
			{
				{ "{SUBTOTAL}", order.Subtotal.ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ "{Subtotal_Item}", order.SubtotalFor(ItemCategory.Item).ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ "{Subtotal_Labor}", order.SubtotalFor(ItemCategory.Labor).ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ Total, order.Total.ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ "{SALESTAXPERCENTAGE}", order.SalesTaxPercentage.ToFormattedPercentageString(CultureInfo.CurrentCulture) },
				{ "{SALESTAXAMOUNT}", order.SalesTaxAmount.ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ "{FEES}", order.Shipping.ToFormattedCurrencyString(CultureInfo.CurrentCulture) },
				{ "{CUSTOMERNAME}", exportInfo.CustomerName },
				{ "{CUSTOMERNUMBER}", exportInfo.CustomerNumber },
				{ "{NUMBER}", order.Number },
				{ "{DATE}", order.DateCreated.ToString(DateFormat, CultureInfo.InvariantCulture) },
				{ "{NOTES}", order.Notes },
				{ "{PAYMENTMETHOD}", order.PaymentMethod },
				{ "{CompanyName}", exportInfo.CompanyName }
			};

			var data = new List<string>();
			var processingText = inputFormat;
			var firstPage = true;
			foreach (var page in pages)
			{
				var output = processingText;
				foreach (var field in ItemFields)
				{
					output = ReplaceItemFields(output, page, field.Key, field.Value);
				}
				foreach (var field in orderFields)
				{
					output = ReplaceField(output, field.Key, field.Value, firstPage && field.Key == Total);
				}
				data.Add(output);

				firstPage = false;
				processingText = spilloverContent;
			}

			return data;
		}

		public string GeneratePreviewData()
		{
			return ExportData(GeneratePreviewOrder(), GeneratePreviewOrderExportInfo()).First();
		}

		public static Order GeneratePreviewOrder()
		{
			var order = new Order(0.07M, RoundingType.RoundUp, true)
			{
				Number = "Invoice001",
				DateCreated = new DateTime(2012, 06, 18),
				Notes = "Notes",
				PaymentMethod = "Cash",
				Shipping = 5
			};
			order.Items.Add(new OrderItem { Id = 1, Name = "Item #1", Number = "001", UnitPrice = 10, InvoiceQuantity = 2 });
			order.Items.Add(new OrderItem { Id = 2, Name = "Labor", Number = "002", UnitPrice = 25, InvoiceQuantity = 1, Category = ItemCategory.Labor, IsTaxExempt = true });
			return order;
		}

		public static OrderExportInfo GeneratePreviewOrderExportInfo()
		{
			return new OrderExportInfo("Test Customer #1", "001", "Your Company's Name");
		}

		/// <summary>
		/// Each call writes two temp files and nothing here deletes them.
		/// </summary>
		public static OrderExporter CreateFromStrings(string normalContent, string spilloverContent)
		{
			var normalTempFile = Path.GetTempFileName();
			File.WriteAllText(normalTempFile, normalContent);

			var spilloverTempFile = Path.GetTempFileName();
			File.WriteAllText(spilloverTempFile, spilloverContent);

			return new OrderExporter(normalTempFile, spilloverTempFile);
		}

		/// <summary>
		/// The number of item rows a template holds: the fewest occurrences of a required item
		/// field, 0 when one is missing.
		/// </summary>
		public static int SupportedItemCount(string inputFormat)
		{
			return RequiredItemFields.Min(field => Regex.Matches(inputFormat, Regex.Escape(field), RegexOptions.IgnoreCase).Count);
		}

		/// <summary>
		/// The nth occurrence gets the nth item; occurrences past the last item become empty.
		/// </summary>
		private static string ReplaceItemFields(string input, IList<OrderItem> items, string fieldText, Func<OrderItem, string> value)
		{
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			if (split.Length <= items.Count)
			{
				if (RequiredItemFields.Contains(fieldText))
				{
					throw ImportExportException.RequiredRepeatedFieldNotPresent(fieldText);
				}
				return input;
			}

			for (int i = 0; i < items.Count; i++)
			{
				split[i] += Escape(value(items[i]));
			}

			return string.Join("", split);
		}

		private static string ReplaceField(string input, string fieldText, string value, bool required)
		{
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			if (split.Length <= 1 && required)
			{
				throw ImportExportException.RequiredFieldNotPresent(fieldText);
			}

			var escaped = Escape(value);
			for (int i = 0; i < split.Length - 1; i++)
			{
				split[i] += escaped;
			}

			return string.Join("", split);
		}

		/// <summary>
		/// XML-escapes a value and turns its braces into brackets, so a value is never taken for a
		/// placeholder.
		/// </summary>
		private static string Escape(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			return SecurityElement.Escape(value.Replace("{", "[").Replace("}", "]"));
		}
	}
}
