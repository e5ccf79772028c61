using Inventory.Common.CustomerInformation;
using Inventory.Common.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;

namespace Inventory.Common.TransactionInformation.Statement
{
	/// <summary>
	/// Fills statement templates by replacing {}-style placeholders with customer, address,
	/// statement and per-transaction values, returning one string per page.
	/// </summary>
	public sealed class StatementExporter
	{
		public StatementExporter(string formatFileName, string spilloverFileName)
		{
			FormatFileName = formatFileName;
			SpilloverFormatFileName = spilloverFileName;
		}

		public string FormatFileName { get; private set; }
		public string SpilloverFormatFileName { get; private set; }

		/// <summary>
		/// Returns the first page followed by one string per spillover page. Without a spillover
		/// file, every transaction goes on a single page built from the main template.
		/// </summary>
		public ICollection<string> ExportData(StatementInfo statement)
		{
			if (statement.Customer == null)
				throw new ImportExportException(ImportExportExceptionType.Data, new ArgumentNullException("statement", "customer must not be null"));

			if (statement.TransactionSummaries == null)
				throw new ImportExportException(ImportExportExceptionType.Data, new ArgumentNullException("statement", "Summaries must not be null"));

			// Any failure while reading either template is wrapped as a FileInput error. A missing
			// or empty spillover file name disables paging instead of failing.
			var inputFormat = string.Empty;
			
			// For spilloverContent: spillover page has no heading, just transactions.
			var spilloverContent = string.Empty;
			try
			{
				using (var reader = new StreamReader(this.FormatFileName))
				{
					inputFormat = reader.ReadToEnd();
				}
				
				if (!string.IsNullOrEmpty(this.SpilloverFormatFileName))
				{
					using (var reader = new StreamReader(this.SpilloverFormatFileName))
					{
						spilloverContent = reader.ReadToEnd();
					}
				}
			}
			catch (Exception e)
			{
				throw new ImportExportException(ImportExportExceptionType.FileInput, e);
			}
			
			// create a copy of statement because we don't want to
			// mess with data the program might print again
			var statementCopy = statement.Copy();
			
			// sort all the transactions by date
			var sortedTransactions = statementCopy.TransactionSummaries.ToList();
			// Sorting happens on a fresh list so the caller's collection keeps its order. The
			// running balances below depend on this order matching SortDirection.
			sortedTransactions.Sort(new TransactionDateComparer(statementCopy.SortDirection));
			
			statementCopy.TransactionSummaries = sortedTransactions;
			
			var splitInvoices = new List<List<TransactionSummary>>();
			
			if (!string.IsNullOrEmpty(this.SpilloverFormatFileName))
			{
				// first page will take X invoices and spillover pages will take Y invoices per page
				var firstPageCount = StatementExporter.SupportedTransactionCount(inputFormat);
				// process the spillover file to see how many transactions per page it supports
				var spilloverPageTransactionCount = StatementExporter.SupportedTransactionCount(spilloverContent);

				splitInvoices.Add(statementCopy.TransactionSummaries.Take(firstPageCount).ToList());

				// Example: 12 transactions with a first page of 5 and a spillover page of 3 leaves
				// 7 remaining, so the pages hold 5, 3, 3 and 1.
				var remainingTransactions = statementCopy.TransactionSummaries.Count - firstPageCount;

				// A spillover template that lacks a required transaction field holds no rows, so
				// the export fails on that field instead of paging forever.
				while (remainingTransactions > 0)
				{
					if (spilloverPageTransactionCount == 0)
					{
						throw ImportExportException.RequiredRepeatedFieldNotPresent(TransactionFields.Intersect(RequiredFields).First(f => spilloverContent.IndexOf(f, StringComparison.OrdinalIgnoreCase) < 0));
					}
					splitInvoices.Add(statementCopy.TransactionSummaries.Skip(statementCopy.TransactionSummaries.Count - remainingTransactions).Take(spilloverPageTransactionCount).ToList());
					remainingTransactions -= spilloverPageTransactionCount;
				}
			}
			else
			{
				splitInvoices.Add(statementCopy.TransactionSummaries.ToList());
			}
			
			// Throws an exception if any of required fields is not present on the first page
			var passedFirstPage = true;
			var processingText = inputFormat;
			var startingTransactionNumber = 0;
			var data = new List<string>();

			// The top, statement and address fields pass !passedFirstPage, so they are required
			// only on the first page and optional on spillover pages.
			foreach (var invoice in splitInvoices)
			{
				// step 1: replace all top fields (doesn't depend on which transaction we're at in the statement)
				var output = ReplaceCustomerFields(processingText, statementCopy.Customer, Fields["CustomerName"], typeof(Customer).GetProperty("Name"), !passedFirstPage);
				output = ReplaceCustomerFields(output, statementCopy.Customer, Fields["CustomerNumber"], typeof(Customer).GetProperty("Number"), !passedFirstPage);
				output = ReplaceCustomerFields(output, statementCopy.Customer, Fields["TotalDue"], typeof(Customer).GetProperty("Owes"), !passedFirstPage);

				// step 2: replace all transaction fields (again, depends on which part of statement we're at
				output = ReplaceTransactionFields(output, invoice, Fields["TransactionDate"], typeof(TransactionSummary).GetProperty("DateCreated"));
				output = ReplaceTransactionFields(output, invoice, Fields["TransactionNumber"], typeof(TransactionSummary).GetProperty("Number"));
				output = ReplaceTransactionFields(output, invoice, Fields["TransactionPaid"], typeof(TransactionSummary).GetProperty("Paid"));
				output = ReplaceTransactionFields(output, invoice, Fields["TransactionOwed"], typeof(TransactionSummary).GetProperty("Owed"));
				// The balance step takes the whole statement plus an offset rather than this
				// page's slice, because each running balance depends on every earlier transaction.
				output = ReplaceTransactionBalanceFields(output, statementCopy, Fields["AfterTransactionBalance"], startingTransactionNumber);

				// step 3: statement specifics
				output = ReplaceStatementFields(output, statementCopy, Fields["PreviousBalance"], typeof(StatementInfo).GetProperty("PreviousBalance"), !passedFirstPage);
				output = ReplaceStatementFields(output, statementCopy, Fields["CompanyName"], typeof(StatementInfo).GetProperty("CompanyName"), !passedFirstPage);

				// replace address fields
				output = ReplaceAddressFields(output, statementCopy.Customer.MailingAddress, Fields["AddressStreet"], typeof(CustomerAddress).GetProperty("StreetAddress"), !passedFirstPage);
				output = ReplaceAddressFields(output, statementCopy.Customer.MailingAddress, Fields["AddressCity"], typeof(CustomerAddress).GetProperty("City"), !passedFirstPage);
				output = ReplaceAddressFields(output, statementCopy.Customer.MailingAddress, Fields["AddressState"], typeof(CustomerAddress).GetProperty("Entity"), !passedFirstPage);
				output = ReplaceAddressFields(output, statementCopy.Customer.MailingAddress, Fields["AddressCountry"], typeof(CustomerAddress).GetProperty("Country"), !passedFirstPage);
				output = ReplaceAddressFields(output, statementCopy.Customer.MailingAddress, Fields["AddressZip"], typeof(CustomerAddress).GetProperty("PostalCode"), !passedFirstPage);

				// add to list of output strings and go to the next set of invoices (not used in non-spillover mode)
				data.Add(output);
				// This offset lets the next page continue the running balance where this page
				// stopped.
				startingTransactionNumber += invoice.Count;

				// switch to spillover part of template
				if (passedFirstPage && splitInvoices.Count != 1)
				{
					passedFirstPage = false;
					processingText = spilloverContent;
				}
			}

			return data;
		}

		public string GeneratePreviewData()
		{
			// create a sample statement
			var sampleStatement = GeneratePreviewStatement();
			// return the first of what the exporter returns
			return ExportData(sampleStatement).First();
		}
		
		/// <summary>
		/// The sample has a payment of 5.61 followed by an order of 55, so the preview shows both
		/// columns and a running balance.
		/// </summary>
		public static StatementInfo GeneratePreviewStatement()
		{
			// create a sample statement
			var sampleStatement = new StatementInfo
			{
				Customer = new Customer { Name = "Test Customer #1", Id = 1, AccountBalance = -55, Number = "001" },
				SortDirection = ListSortDirection.Ascending,
				CompanyName = "Your Company's Name"
			};

			sampleStatement.Customer.Addresses.Add(new CustomerAddress { StreetAddress = "Street Address", City = "City", Entity = "State", PostalCode = "Postal Code" });

			sampleStatement.TransactionSummaries.Add(
				new TransactionSummary { CustomerId = 1, DateCreated = new DateTime(2012, 06, 17), Number = "Invoice001", Owed = 0, Paid = 5.61M, TransactionType = TransactionType.Payment });
			sampleStatement.TransactionSummaries.Add(
				new TransactionSummary { CustomerId = 1, DateCreated = new DateTime(2012, 06, 18), Number = "Invoice002", Owed = 55, Paid = 0, TransactionType = TransactionType.Order });

			return sampleStatement;
		}
		
		private const string DateFormat = "MM/dd/yyyy";

		/// <summary>
		/// The lookup key is ignore-case, and the placeholder text is matched ignore-case too.
		/// AddressState maps to the Entity property.
		/// </summary>
		private static readonly IDictionary<string, string> Fields = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
		{
			// statement-wide fields

			{ "PreviousBalance", "{PreviousBalance}" },

			{ "CustomerName", "{CustomerName}" },
			{ "CustomerNumber", "{CustomerNumber}" },
			{ "TotalDue", "{Total}" },

			// transaction-specific fields

			{ "TransactionNumber", "{TransactionNumber}" },
			{ "TransactionDate", "{TransactionDate}" },
			{ "TransactionPaid", "{TransactionPaid}" },
			{ "TransactionOwed", "{TransactionOwed}" },
			{ "AfterTransactionBalance", "{TransactionBalance}" },

			{ "AddressStreet", "{CustomerAddressStreet}" },
			{ "AddressCity", "{CustomerAddressCity}" },
			{ "AddressState", "{CustomerAddressEntity}" },
			{ "AddressCountry", "{CustomerAddressCountry}" },
			{ "AddressZip", "{CustomerAddressPostalCode}" },

			{ "CompanyName", "{CompanyName}" }
		};

		/// <summary>
		/// These placeholders must be present. The transaction ones also decide how many rows a
		/// template can hold.
		/// </summary>
		private static readonly ICollection<string> RequiredFields = new List<string>
		{
			Fields["TransactionDate"],
			Fields["TransactionPaid"],
			Fields["TransactionOwed"],
			Fields["AfterTransactionBalance"],
			Fields["PreviousBalance"],
			Fields["TotalDue"]
		};

		private static readonly ICollection<string> TransactionFields = new List<string>
		{
			Fields["TransactionDate"],
			Fields["TransactionPaid"],
			Fields["TransactionOwed"],
			Fields["TransactionNumber"],
			Fields["AfterTransactionBalance"]
		};

		private sealed class TransactionDateComparer : IComparer<TransactionSummary>
		{
			public TransactionDateComparer(ListSortDirection sortDirection)
			{
				SortDirection = sortDirection;
			}

			public int Compare(TransactionSummary x, TransactionSummary y)
			{
				// date follows the statement's sort direction
				if (SortDirection == ListSortDirection.Ascending)
					return x.DateCreated.CompareTo(y.DateCreated);
				else
					return y.DateCreated.CompareTo(x.DateCreated);
			}

			public ListSortDirection SortDirection { get; private set; }
		}

		/// <summary>
		/// A null address fills its placeholders with an empty string instead of failing. None of
		/// the address placeholders is in RequiredFields, so a missing one is never an error.
		/// </summary>
		private static string ReplaceAddressFields(string input, CustomerAddress address, string fieldText, PropertyInfo addressProperty, bool spilloverMode)
		{
			// Splitting on the placeholder gives one more piece than the number of occurrences.
			// The value is appended to every piece except the last, which replaces each
			// occurrence.
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);

			var isRequiredOnSpilloverMode = RequiredFields.Contains(fieldText) && !spilloverMode;

			if (split.Length <= 1 && isRequiredOnSpilloverMode)
			{
				throw ImportExportException.RequiredFieldNotPresent(fieldText);
			}

			var count = split.Length - 1;
			object value = null;

			if (address == null)
			{
				value = "";
			}
			else
			{
				value = addressProperty.GetValue(address, null);
			}

			// A value that holds a placeholder gets [] instead of {}, so a later pass does not
			// substitute into it.
			if (addressProperty.PropertyType.Equals(typeof(string)) && PropertyMatchesFieldName(value))
			{
				// value holds a {}-style field. replace braces with brackets so it is not taken for a field.
				value = ((string)value).Replace("{", "[").Replace("}", "]");
			}

			for (int i = 0; i < count; i++)
			{
				if (value != null)
				{
					// Values are XML-escaped, so &, <, >, quotes and apostrophes come out as
					// entities.
					split[i] += SecurityElement.Escape(value.ToString());
				}
			}

			return string.Join("", split);
		}

		private static string ReplaceStatementFields(string input, StatementInfo statement, string fieldText, PropertyInfo statementProperty, bool spilloverMode)
		{
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			var count = split.Length - 1;

			var isRequiredOnSpilloverMode = RequiredFields.Contains(fieldText) && !spilloverMode;

			if (split.Length <= 1 && isRequiredOnSpilloverMode)
			{
				throw ImportExportException.RequiredFieldNotPresent(fieldText);
			}

			var value = statementProperty.GetValue(statement, null);

			if (statementProperty.PropertyType.Equals(typeof(string)) && PropertyMatchesFieldName(value))
			{
				// value holds a {}-style field. replace braces with brackets so it is not taken for a field.
				value = ((string)value).Replace("{", "[").Replace("}", "]");
			}
			else if (statementProperty.PropertyType.Equals(typeof(decimal)))
			{
				// Decimals are formatted as currency for the current culture, so output differs
				// between machines.
				value = ((decimal)value).ToFormattedCurrencyString(CultureInfo.CurrentCulture);
			}

			for (int i = 0; i < count; i++)
			{
				if (value != null)
				{
					split[i] += SecurityElement.Escape(value.ToString());
				}
			}

			return String.Join("", split);
		}

		private static string ReplaceCustomerFields(string input, Customer customer, string fieldText, PropertyInfo customerProperty, bool spilloverMode)
		{
			// for example, {Total} is the fieldText and Owes is the customerProperty
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			var count = split.Length - 1;

			var isRequiredOnSpilloverMode = RequiredFields.Contains(fieldText) && !spilloverMode;

			if (split.Length <= 1 && isRequiredOnSpilloverMode)
			{
				throw ImportExportException.RequiredFieldNotPresent(fieldText);
			}

			var value = customerProperty.GetValue(customer, null);
			if (customerProperty.PropertyType.Equals(typeof(string)) && PropertyMatchesFieldName(value))
			{
				// value holds a {}-style field. replace braces with brackets so it is not taken for a field.
				value = ((string)value).Replace("{", "[").Replace("}", "]");
			}
			else if (customerProperty.PropertyType.Equals(typeof(decimal)))
			{
				value = ((decimal)value).ToFormattedCurrencyString(CultureInfo.CurrentCulture);
			}

			for (int i = 0; i < count; i++)
			{
				if (value != null)
				{
					split[i] += SecurityElement.Escape(value.ToString());
				}
			}

			return String.Join("", split);
		}

		/// <summary>
		/// The nth occurrence gets the nth transaction. Extra occurrences beyond the transaction
		/// count stay as empty text, because only the first transactions.Count pieces receive a
		/// value.
		/// </summary>
		private static string ReplaceTransactionFields(string input, ICollection<TransactionSummary> transactions, string fieldText, PropertyInfo transactionProperty)
		{
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			var count = transactions.Count + 1;

			// Too few occurrences for this page's transactions is an error only for required
			// fields. An optional field such as {TransactionNumber} is then left untouched in
			// every row.
			if (split.Length < count && RequiredFields.Contains(fieldText))
			{
				throw ImportExportException.RequiredRepeatedFieldNotPresent(fieldText);
			}

			if (split.Length < count)
			{
				// panic
				return input;
			}

			var i = 0;
			foreach (var t in transactions)
			{
				var value = transactionProperty.GetValue(t, null);
				if (transactionProperty.PropertyType.Equals(typeof(string)) && PropertyMatchesFieldName(value))
				{
					// value holds a {}-style field. replace braces with brackets so it is not taken for a field.
					value = ((string)value).Replace("{", "[").Replace("}", "]");
				}
				else if (transactionProperty.PropertyType.Equals(typeof(decimal)))
				{
					value = ((decimal)value).ToFormattedCurrencyString(CultureInfo.CurrentCulture);
				}
				else if (transactionProperty.PropertyType.Equals(typeof(DateTime)))
				{
					// Dates always use the MM/dd/yyyy format with the invariant culture,
					// regardless of the current culture.
					value = ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
				}

				if (value != null)
				{
					split[i] += SecurityElement.Escape(value.ToString());
				}

				// increment cursor
				i++;
			}

			return String.Join("", split);
		}

		private static string ReplaceTransactionBalanceFields(string input, StatementInfo statement, string fieldText, int startingTransactionNumber)
		{
			// Unlike the other transaction fields, a short template is not rejected here. Balances
			// fill the occurrences that exist, and the loop stops once all are used.
			var split = Regex.Split(input, Regex.Escape(fieldText), RegexOptions.IgnoreCase);
			var count = split.Length - 1;

			if (count == 0 && RequiredFields.Contains(fieldText))
			{
				throw ImportExportException.RequiredRepeatedFieldNotPresent(fieldText);
			}

			if (count == 0)
			{
				// panic
				return input;
			}

			int tracker = 0;
			int repeatCounter = 0;
			// In ascending order the balance is counted forward from PreviousBalance, and each row
			// shows the balance after its transaction. Example: a previous balance of 0, then a
			// payment of 5.61 shows -5.61, then an order of 55 shows 49.39.
			if (statement.SortDirection == ListSortDirection.Ascending)
			{
				decimal balance = statement.PreviousBalance;
				foreach (var summary in statement.TransactionSummaries)
				{
					balance += summary.Owed - summary.Paid;
					if (tracker >= startingTransactionNumber)
					{
						var value = balance.ToFormattedCurrencyString(CultureInfo.CurrentCulture);
						if (value != null)
						{
							split[repeatCounter] += SecurityElement.Escape(value);
						}
						repeatCounter++;
					}
					tracker++;

					if (repeatCounter == count)
						break;
				}
			}
			else
			{
				// In descending order the balance is counted backward from the current total, and
				// each row is printed before its own effect is removed, so it still shows the
				// balance after that transaction.
				decimal balance = statement.Customer.Owes;
				foreach (var summary in statement.TransactionSummaries)
				{
					if (tracker >= startingTransactionNumber)
					{
						var value = balance.ToFormattedCurrencyString(CultureInfo.CurrentCulture);
						if (value != null)
						{
							split[repeatCounter] += SecurityElement.Escape(value);
						}
						repeatCounter++;
					}
					balance -= summary.Owed - summary.Paid;
					tracker++;

					if (repeatCounter == count)
						break;
				}
			}

			return String.Join("", split);
		}

		// helper to determine if a value holds a {} type field so its braces can be replaced
		private static bool PropertyMatchesFieldName(object propertyValue)
		{
			var val = propertyValue as string;
			if (string.IsNullOrWhiteSpace(val))
			{
				// false (no match)
				return false;
			}
			else
			{
				// true if val holds any of the field values, in any letter case
				return Fields.Values.Any(f => val.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
			}
		}

		/// <summary>
		/// Each call writes two temp files and nothing here deletes them.
		/// </summary>
		public static StatementExporter CreateFromStrings(string normalContent, string spilloverContent)
		{
			// write content of normal format to a temp file
			var normalTempFile = Path.GetTempFileName();
			using (var writer = new StreamWriter(normalTempFile))
			{
				writer.Write(normalContent);
			}

			// write content of spillover format to a temp file
			var spilloverTempFile = Path.GetTempFileName();
			using (var writer = new StreamWriter(spilloverTempFile))
			{
				writer.Write(spilloverContent);
			}

			// new up a StatementExporter from filenames for generating some preview content
			return new StatementExporter(normalTempFile, spilloverTempFile);
		}

		// provides a method for callers to know how many transactions are supported in a format.
		// intersects the required fields with the transaction fields so for example if someone
		// does {TransactionOwed}{TransactionPaid} we don't look for {TransactionNumber} and therefore
		// do not return zero
		public static int SupportedTransactionCount(string inputFormat)
		{
			// This is the smallest occurrence count among required transaction placeholders, so a
			// row counts only when every required field appears in it. A template without them
			// yields 0.
			int transactionCount = -1;
			
			foreach (var field in TransactionFields.Intersect(RequiredFields))
			{
				var matches = Regex.Matches(inputFormat, Regex.Escape(field), RegexOptions.IgnoreCase);
				if (transactionCount == -1)
					transactionCount = matches.Count;
				else
					transactionCount = Math.Min(transactionCount, matches.Count);
			}

			return transactionCount;
		}
	}
}
