using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using Inventory.Common.TransactionInformation;
using Inventory.Persistence.SingleUser;
using Xunit;

namespace Inventory.Tests
{
	public class MigrationTests
	{
		/// <summary>
		/// Each helper opens and disposes its own connection, so the database file is not held open
		/// between steps. System.Data.SQLite expands |DataDirectory| from the application domain's
		/// DataDirectory setting, and s.Db is appended after it.
		/// </summary>
		private static long Scalar(Stores s, string sql)
		{
			using (var connection = new SQLiteConnection("Data Source=|DataDirectory|" + s.Db))
			{
				connection.Open();
				using (var command = new SQLiteCommand(sql, connection))
				{
					return Convert.ToInt64(command.ExecuteScalar());
				}
			}
		}

		private static void Execute(Stores s, string sql)
		{
			using (var connection = new SQLiteConnection("Data Source=|DataDirectory|" + s.Db))
			{
				connection.Open();
				using (var command = new SQLiteCommand(sql, connection))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		[Fact]
		public void NewDatabaseBesideAnOptionsFileMigratesToTheNewestOnceOnly()
		{
			var s = new Stores(migrate: false);
			// An options file without reports settings, as the program writes it today.
			new OptionsPersistence(s.OptionsFile).Save(PrimaryProgramOptions.Default);

			s.Migrate();
			// user_version holds the schema number, and 12 is the newest these tests expect. A
			// fresh database gains the PaymentMethods table on the way.
			Assert.Equal(12, Scalar(s, "PRAGMA user_version;"));
			Assert.Equal(1, Scalar(s, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'PaymentMethods';"));

			// A second run on a database already at 12 leaves the version where it is.
			MigrationRunner.Run(s.Db, s.OptionsFile);
			Assert.Equal(12, Scalar(s, "PRAGMA user_version;"));
		}

		[Fact]
		public void OlderDatabaseRunsOnlyTheLaterMigrations()
		{
			var s = new Stores(migrate: false);
			// The database is stamped at version 10 and holds only an Items table with one row, so
			// only the steps after 10 can apply.
			Execute(s, "CREATE TABLE Items (name text); INSERT INTO Items (name) VALUES ('old'); PRAGMA user_version = 10;");

			MigrationRunner.Run(s.Db, s.OptionsFile);

			Assert.Equal(12, Scalar(s, "PRAGMA user_version;"));
			// The existing row gains a category column holding ItemCategory.Unknown. No Customers
			// table appears, so the steps up to 10 were not run.
			Assert.Equal((long)ItemCategory.Unknown, Scalar(s, "SELECT category FROM Items;"));
			Assert.Equal(0, Scalar(s, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'Customers';"));
		}

		[Fact]
		public void NewerDatabaseThrows()
		{
			var s = new Stores(migrate: false);
			Execute(s, "PRAGMA user_version = 99;");
			// A version above the newest known one is refused with OutdatedSchemaException.
			Assert.Throws<OutdatedSchemaException>(() => MigrationRunner.Run(s.Db, s.OptionsFile));
		}
	}

	public class InventoryPersistenceTests
	{
		private static InventoryItem Item(string name, string number, long quantity = 10, long lowStock = 0)
		{
			return new InventoryItem { Name = name, Number = number, UnitPrice = 2.5M, TrackInventoryQuantity = true, InventoryQuantity = quantity, LowStockQuantity = lowStock, Category = ItemCategory.Labor };
		}

		[Fact]
		public void SavesGetsAndUpdatesAnItem()
		{
			var s = new Stores();
			var item = Item("Bolt", "B1");
			item.Cost = 1.1M;
			s.Inventory.Save(item);

			// Save assigns item.Id, which the read uses. Price, cost, category and tracking come
			// back as saved, and a markup never set reads back as null.
			var read = s.Inventory.GetItem(item.Id);
			Assert.Equal("Bolt", read.Name);
			Assert.Equal(2.5M, read.UnitPrice);
			Assert.Equal(1.1M, read.Cost);
			Assert.Null(read.MarkupPercentage);
			Assert.Equal(ItemCategory.Labor, read.Category);
			Assert.True(read.TrackInventoryQuantity);

			read.InventoryQuantity = 3;
			s.Inventory.Save(read);
			Assert.Equal(3, s.Inventory.GetItem(item.Id).InventoryQuantity);
			// Name lookup ignores case, so bolt finds Bolt; number lookup needs an existing
			// number.
			Assert.True(s.Inventory.ItemExistsWithName("bolt"));
			Assert.True(s.Inventory.ItemExistsWithNumber("B1"));
			Assert.False(s.Inventory.ItemExistsWithNumber("B2"));
		}

		[Fact]
		public void MissingItemThrowsItemNotFound()
		{
			var s = new Stores();
			Assert.Throws<ItemNotFoundException>(() => s.Inventory.GetItem(42));
		}

		[Fact]
		public void SearchesByTextWithPagingAndSort()
		{
			var s = new Stores();
			foreach (var name in new[] { "Washer C", "Washer A", "Nut", "Washer B" })
			{
				s.Inventory.Save(Item(name, name.Replace(" ", "")));
			}

			var options = new ItemSearchOptions { SearchText = "wash", ItemsPerPage = 2, SortBy = InventorySortBy.Name, Include = InventoryIncludeSetting.Normal };
			// wash matches the three washers regardless of case. At 2 per page that makes ceil(3 /
			// 2) = 2 pages, with page indexes starting at 0 and names in order.
			Assert.Equal(3, s.Inventory.GetCount(options));
			Assert.Equal(2, s.Inventory.GetNumberOfPages(options));
			Assert.Equal(new[] { "Washer A", "Washer B" }, s.Inventory.GetItems(options, 0).Select(i => i.Name));
			Assert.Equal(new[] { "Washer C" }, s.Inventory.GetItems(options, 1).Select(i => i.Name));
		}

		[Fact]
		public void RestockFilterListsOnlyItemsToRestock()
		{
			var s = new Stores();
			s.Inventory.Save(Item("Low", "1", quantity: 2, lowStock: 5));
			s.Inventory.Save(Item("Empty", "2", quantity: 0));
			s.Inventory.Save(Item("Plenty", "3", quantity: 9, lowStock: 5));
			var gone = Item("Gone", "4", quantity: 0);
			gone.IsDiscontinued = true;
			s.Inventory.Save(gone);

			// Low has 2 against its mark of 5 and Empty has 0, so both count. Plenty has 9 against
			// 5, and Gone is discontinued, so the count is 2.
			Assert.Equal(2, s.Inventory.RestockCount);
			var options = new ItemSearchOptions { SearchText = "", ItemsPerPage = 10, SortBy = InventorySortBy.InventoryQuantity, Include = InventoryIncludeSetting.OnlyRestock };
			// Sorted by quantity ascending, Empty with 0 comes before Low with 2.
			Assert.Equal(new[] { "Empty", "Low" }, s.Inventory.GetItems(options, 0).Select(i => i.Name));
		}

		[Fact]
		public void BatchModeImportsMany()
		{
			var s = new Stores();
			// Saves go through the batch object, and all 30 are counted once it is disposed.
			using (var batch = s.Inventory.BatchMode())
			{
				for (var i = 0; i < 30; i++)
				{
					batch.Save(Item("Part " + i, "P" + i));
				}
			}
			Assert.Equal(30, s.Inventory.GetCount(new ItemSearchOptions { SearchText = "", ItemsPerPage = 10, Include = InventoryIncludeSetting.All }));
		}
	}

	public class SearcherTests
	{
		[Fact]
		public void SearchersPageThroughTheStores()
		{
			var s = new Stores();
			// The searchers below take their page size from the stored options, so it is saved as
			// 2 before they are built.
			var options = s.Options.GetPrimaryProgramOptions();
			options.SearchItemsPerPage = 2;
			s.Options.Save(options);
			for (var i = 0; i < 5; i++)
			{
				s.Inventory.Save(new InventoryItem { Name = "Item " + i, Number = "N" + i });
				var customer = new Customer { Name = "Customer " + i };
				s.Customer.Save(customer);
				s.Transaction.Save(new Payment { CustomerId = customer.Id, Amount = 1, DateCreated = new DateTime(2020, 1, i + 1) });
			}

			var items = new InventorySearcher(s.Inventory, s.Options);
			// Five items at 2 per page give 3 pages.
			Assert.Equal(3, items.CurrentTotalNumberOfPages);
			var last = s.Inventory.GetItems(new ItemSearchOptions { SearchText = "Item 4", ItemsPerPage = 1, Include = InventoryIncludeSetting.All }, 0).Single();
			Assert.Contains(items.NewSearchForPageWithItem(last.Id), i => i.Id == last.Id);
			// Item 4 is on the last page, index 2, and the searcher moves there; an Id with no
			// item throws ArgumentException.
			Assert.Equal(2, items.CurrentPageNumber);
			Assert.Throws<ArgumentException>(() => items.NewSearchForPageWithItem(999));

			var customers = new CustomerSearcher(s.Customer, s.Options);
			// Two steps forward from page 0 reach the last page, which holds the fifth customer
			// alone.
			customers.GoToNextPage();
			customers.GoToNextPage();
			Assert.False(customers.HasNextPage);
			Assert.Single(customers.CurrentPage);

			var transactions = new TransactionSearcher(s.Transaction, s.Options);
			Assert.Equal(3, transactions.CurrentTotalNumberOfPages);
			// The first transaction on page 0 is the latest payment, so the newest comes first.
			Assert.Equal(new DateTime(2020, 1, 5), transactions.CurrentPage.First().DateCreated);
		}
	}

	public class CustomerPersistenceTests
	{
		[Fact]
		public void SavesEditsAndFindsACustomerWithItsContacts()
		{
			var s = new Stores();
			var category = new CustomerCategory { Name = "Trade", DefaultDiscountRate = 0.1M, DefaultTaxExempt = true };
			s.Customer.Save(category);
			PersistenceChangedEventArgs<CustomerCategory> notice = null;
			s.Customer.CategoryChangedNotifier.PersistenceChanged += (sender, e) => notice = e;
			category.Name = "Wholesale";
			// Saving the renamed category raises CategoryChangedNotifier with both the old and the
			// new values.
			s.Customer.Save(category);
			Assert.Equal(new[] { "Trade", "Wholesale" }, new[] { notice.OldData.Name, notice.NewData.Name });

			var customer = new Customer { Name = "Acme Ltd", Number = "C-7", Category = category };
			customer.Addresses.Add(new CustomerAddress { StreetAddress = "1 Main", City = "Town", Entity = "ST", PostalCode = "111", Description = "Primary" });
			customer.Addresses.Add(new CustomerAddress { StreetAddress = "2 Side", City = "Town", Entity = "ST", PostalCode = "222", Description = "Mailing" });
			customer.EmailAddresses.Add(new CustomerEmailAddress { Email = "a@acme.test" });
			customer.PhoneNumbers.Add(new CustomerPhoneNumber { PhoneNumber = "(555) 123-4567" });
			s.Customer.Save(customer);

			var read = s.Customer.GetCustomer(customer.Id);
			Assert.Equal("Wholesale", read.Category.Name);
			Assert.Equal(0.1M, read.Category.DefaultDiscountRate);
			Assert.Equal(2, read.Addresses.Count);
			// MailingAddress gives the second address, the one described as Mailing.
			Assert.Equal("2 Side", read.MailingAddress.StreetAddress);
			Assert.Equal("a@acme.test", read.EmailAddresses.Single().Email);

			read.Addresses.Remove(read.Addresses.First(a => a.Description == "Mailing"));
			read.Notes = "edited";
			// Saving after removing an address deletes it from the store, and only 1 Main remains
			// on the next read.
			s.Customer.Save(read);
			var edited = s.Customer.GetCustomer(customer.Id);
			Assert.Equal("1 Main", edited.Addresses.Single().StreetAddress);
			Assert.Equal("edited", edited.Notes);

			var byName = s.Customer.GetCustomers(new CustomerSearchOptions { SearchText = "acme", SearchBy = CustomerSearchBy.NameOrNumber, ItemsPerPage = 10 }, 0);
			Assert.Equal(customer.Id, byName.Single().Id);
			var hidden = new Customer { Name = "Hidden", IsHidden = true };
			hidden.PhoneNumbers.Add(new CustomerPhoneNumber { PhoneNumber = "555-1234" });
			s.Customer.Save(hidden);
			// The search matches digits alone: 555123 is found inside (555) 123-4567 once
			// punctuation is ignored. The hidden customer's 555-1234 holds the same digits but is
			// left out of both the list and the count.
			var phoneSearch = new CustomerSearchOptions { SearchText = "555123", SearchBy = CustomerSearchBy.PhoneNumber, ItemsPerPage = 10 };
			Assert.Equal(customer.Id, s.Customer.GetCustomers(phoneSearch, 0).Single().Id);
			Assert.Equal(1, s.Customer.GetCount(phoneSearch));
		}
	}

	public class TransactionPersistenceTests
	{
		[Fact]
		public void OrderIsStoredWithItsFileAndMovesBalanceAndStock()
		{
			var s = new Stores();
			var item = new InventoryItem { Name = "Bolt", Number = "B1", UnitPrice = 10, TrackInventoryQuantity = true, InventoryQuantity = 5 };
			s.Inventory.Save(item);
			var customer = new Customer { Name = "Acme" };
			s.Customer.Save(customer);

			// Worked total: 2 bolts at 10 make 20, plus 10 % tax of 2, for 22 owed on credit;
			// stock goes from 5 − 2 to 3.
			var order = new Order(0.1M, RoundingType.RoundUp, false) { CustomerId = customer.Id, IsOnCredit = true, Number = "O-1" };
			order.AddInventoryItem(item, 0, false);
			order.Items.Single().InvoiceQuantity = 2;
			s.Transaction.Save(order);

			// The order is also written as invoices/<Id>.xml under the store folder.
			Assert.True(File.Exists(Path.Combine(s.Folder, "invoices", order.Id + ".xml")));
			var read = s.Transaction.GetOrder(order.Id);
			Assert.Equal(22M, read.Total);
			Assert.Equal("O-1", read.Number);
			Assert.Equal(22M, s.Customer.GetCustomer(customer.Id).Owes);
			Assert.Equal(3, s.Inventory.GetItem(item.Id).InventoryQuantity);

			// Deleting removes that file, returns the stock to 5 and clears the balance.
			s.Transaction.DeleteOrder(order.Id);
			Assert.False(File.Exists(Path.Combine(s.Folder, "invoices", order.Id + ".xml")));
			Assert.Equal(0M, s.Customer.GetCustomer(customer.Id).AccountBalance);
			Assert.Equal(5, s.Inventory.GetItem(item.Id).InventoryQuantity);
		}

		[Fact]
		public void EditingAnOrderOnCreditMovesBalanceAndStockByTheDifference()
		{
			var s = new Stores();
			var bolt = new InventoryItem { Name = "Bolt", Number = "B1", UnitPrice = 10, TrackInventoryQuantity = true, InventoryQuantity = 5 };
			var nut = new InventoryItem { Name = "Nut", Number = "N1", UnitPrice = 1, TrackInventoryQuantity = true, InventoryQuantity = 4 };
			s.Inventory.Save(bolt);
			s.Inventory.Save(nut);
			var customer = new Customer { Name = "Acme" };
			s.Customer.Save(customer);
			var order = new Order(0, RoundingType.RoundUp, false) { CustomerId = customer.Id, IsOnCredit = true };
			order.AddInventoryItem(bolt, 0, false);
			// Adding the same item twice makes one line of quantity 2, so the order comes to 2 ×
			// 10 + 1 × 1 = 21.
			order.AddInventoryItem(bolt, 0, false);
			order.AddInventoryItem(nut, 0, false);
			s.Transaction.Save(order);
			Assert.Equal(21M, s.Customer.GetCustomer(customer.Id).Owes);

			var edited = s.Transaction.GetOrder(order.Id);
			edited.Items.Single(i => i.Id == bolt.Id).InvoiceQuantity = 3;
			edited.RemoveItem(edited.Items.Single(i => i.Id == nut.Id));
			// The edit raises the bolts from 2 to 3 and drops the nut, so 30 is owed. Bolt stock
			// goes to 5 − 3 = 2 and nut stock back to 4: only the difference from the saved order
			// moves.
			s.Transaction.Save(edited);

			Assert.Equal(30M, s.Customer.GetCustomer(customer.Id).Owes);
			Assert.Equal(2, s.Inventory.GetItem(bolt.Id).InventoryQuantity);
			Assert.Equal(4, s.Inventory.GetItem(nut.Id).InventoryQuantity);
		}

		[Fact]
		public void PaymentsAreStoredFilteredAndDeleted()
		{
			var s = new Stores();
			var first = new Customer { Name = "First" };
			var second = new Customer { Name = "Second" };
			s.Customer.Save(first);
			s.Customer.Save(second);

			var payment = new Payment { CustomerId = first.Id, Amount = 12.5M, DateCreated = new DateTime(2021, 3, 1, 10, 0, 0), PaymentMethod = "Cheque" };
			s.Transaction.Save(payment);
			s.Transaction.Save(new Payment { CustomerId = second.Id, Amount = 1, DateCreated = new DateTime(2021, 5, 1) });

			Assert.Equal(12.5M, s.Transaction.GetPayment(payment.Id).Amount);
			// A payment with no order leaves the customer owing −12.5, a credit.
			Assert.Equal(-12.5M, s.Customer.GetCustomer(first.Id).Owes);

			// A range whose from and to dates are the same day still finds the 10:00 payment, so
			// ToDate covers its whole day.
			var sameDay = new TransactionSearchOptions { FromDate = new DateTime(2021, 3, 1), ToDate = new DateTime(2021, 3, 1), ItemsPerPage = 10 };
			Assert.Equal(payment.Id, s.Transaction.GetSummaries(sameDay, 0).Single().Id);
			// The constructor's customer Id limits the search to that customer's single payment.
			var secondOnly = new TransactionSearchOptions(second.Id) { ItemsPerPage = 10 };
			Assert.Equal(1, s.Transaction.GetCount(secondOnly));

			s.Transaction.DeletePayment(payment.Id);
			// Deleting the payment brings the balance back to 0.
			Assert.Equal(0M, s.Customer.GetCustomer(first.Id).AccountBalance);
		}

		[Fact]
		public void PaymentMethodsIgnoreDuplicatesAndBlanks()
		{
			var s = new Stores();
			// Cash must already be in the list, since only Cheque is added below.
			var count = s.Transaction.PaymentMethods.Count;
			s.Transaction.AddPaymentMethod("Cheque");
			s.Transaction.AddPaymentMethod("Cheque");
			s.Transaction.AddPaymentMethod("  ");
			// The repeated Cheque and the blank entry are ignored, so the list grows by one.
			Assert.Equal(count + 1, s.Transaction.PaymentMethods.Count);
			Assert.Contains("Cash", s.Transaction.PaymentMethods);
		}
	}

	public class OptionsPersistenceTests
	{
		[Fact]
		public async Task SavesReloadsAndNumbersTransactions()
		{
			var s = new Stores();
			// Fresh stores refuse to generate an order number, throwing NotSupportedException.
			Assert.Throws<NotSupportedException>(() => s.Options.GenerateOrderNumber());

			var options = s.Options.GetPrimaryProgramOptions();
			options.CompanyName = "Talvilin Test";
			options.NextOrderNumber = "1000";
			options.NextPaymentNumber = "P-09";
			s.Options.Save(options);

			var reloaded = new OptionsPersistence(s.OptionsFile);
			// Another instance, as in a second program window, that read the options earlier.
			var other = new OptionsPersistence(s.OptionsFile);
			other.GetPrimaryProgramOptions();
			Assert.Equal("Talvilin Test", reloaded.GetPrimaryProgramOptions().CompanyName);
			// Each call hands out the stored number and saves the next one. other read the options
			// earlier yet continues at 1002, so numbers come from the file, not from an earlier
			// read.
			Assert.Equal("1000", reloaded.GenerateOrderNumber());
			Assert.Equal("1001", reloaded.GenerateOrderNumber());
			Assert.Equal("1002", other.GenerateOrderNumber());
			Assert.Equal("P-09", reloaded.GeneratePaymentNumber());
			// P-09 is handed out and P-10 stored, with the prefix and width kept.
			Assert.Equal("P-10", new OptionsPersistence(s.OptionsFile).GetPrimaryProgramOptions().NextPaymentNumber);

			// A failed read lets go of the numbers, so a caller on another thread still gets one.
			var text = File.ReadAllText(s.OptionsFile);
			// Unreadable options make both generators throw InvalidOperationException.
			File.WriteAllText(s.OptionsFile, "not xml");
			Assert.Throws<InvalidOperationException>(() => other.GenerateOrderNumber());
			Assert.Throws<InvalidOperationException>(() => other.GeneratePaymentNumber());
			File.WriteAllText(s.OptionsFile, text);
			// The two calls run on another thread with a ten-second limit, so anything left held
			// by the failed calls would show as a timeout, not as a hung test.
			var next = Task.Run(() => other.GenerateOrderNumber() + other.GeneratePaymentNumber());
			Assert.Same(next, await Task.WhenAny(next, Task.Delay(TimeSpan.FromSeconds(10))));
			// The failed calls used up no numbers: order 1003 follows 1002, and payment P-10
			// follows P-09.
			Assert.Equal("1003P-10", await next);
		}
	}

	public class WorkInProgressTests
	{
		[Fact]
		public void KeepsDraftsForNewAndExistingModels()
		{
			var s = new Stores();
			var newOrder = new Order(0.07M, RoundingType.RoundUp, true) { Notes = "draft" };
			newOrder.Items.Add(new OrderItem { Name = "Special", UnitPrice = 3, InvoiceQuantity = 2 });
			// A model without an Id is kept as the draft for a new one; models with Ids are kept
			// per type and Id.
			s.Wip.Save(newOrder);
			s.Wip.Save(new Order { Id = 3, Notes = "edited order" });
			s.Wip.Save(new InventoryItem { Id = 4, Name = "Edited item" });
			s.Wip.Save(new Customer { Id = 5, Name = "Edited customer" });
			s.Wip.Save(new Payment { Id = 6, CustomerId = 5, Amount = 2 });

			Assert.True(s.Wip.HasDataForNew<Order>());
			// The new-order draft's subtotal is 2 × 3 = 6.
			Assert.Equal(6M, s.Wip.Get<Order>().Subtotal);
			Assert.Equal("Edited item", s.Wip.Get<InventoryItem>(4).Name);
			Assert.True(s.Wip.HasAnyDataForExisting());
			Assert.Equal("edited order", s.Wip.Get<Order>(3).Notes);
			// Drafts for existing models of all four types are listed together. The Ids are sorted
			// here so the check does not depend on listing order.
			Assert.Equal(new long[] { 3, 4, 5, 6 }, s.Wip.AllExistingData().Select(m => m.Id).OrderBy(i => i));

			s.Wip.Delete<Order>();
			s.Wip.Delete<Order>(3);
			s.Wip.Delete<InventoryItem>(4);
			s.Wip.Delete<Customer>(5);
			s.Wip.Delete<Payment>(6);
			Assert.False(s.Wip.HasDataForNew<Order>());
			// After every draft is deleted by type and Id, none remain for new or existing models.
			Assert.False(s.Wip.HasAnyDataForExisting());
		}
	}
}
