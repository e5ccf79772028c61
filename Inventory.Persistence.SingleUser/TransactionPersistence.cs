/*
 * Stores sales transactions for a single-user setup. Every order and payment is a row in the
 * SQLite Transactions table, and each order is also written in full as an XML file named after its
 * row id. Reads of a full order come only from that XML file. Payments, summaries, counts and
 * pages come only from the table, with customer names filled in through the customer persistence.
 * Each operation opens its own short-lived connection from ConnectionString. The constructor
 * creates the XML folder and seeds default payment methods when the PaymentMethods table is empty.
 */
using System.Data.SQLite;
using System;
using Inventory.Common;
using Inventory.Common.TransactionInformation;
using System.Collections.Generic;
using Inventory.SQLite;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Inventory.Common.CustomerInformation;
using Inventory.Common.InventoryInformation;
using System.Linq;
using Inventory.Common.Resources;
using System.Data;
using System.Globalization;

namespace Inventory.Persistence.SingleUser
{
    /// <summary>
    /// A sealed SQLite and XML implementation of the transaction store; the inherited Add, Update
    /// and Delete entry points reach the protected Base overrides here.
    /// </summary>
    public sealed class TransactionPersistence : TransactionPersistenceBase
    {
        public TransactionPersistence(
            string databaseFileName,
            string xmlDirectoryName,
            ICustomerPersistence customerPersistence,
            IOptionsPersistence optionsPersistence,
            IInventoryPersistence inventoryPersistence)
            : base(customerPersistence, optionsPersistence, inventoryPersistence)
        {
            // An empty string is rejected the same way as null, so both raise
            // ArgumentNullException for the file and folder names.
            if (String.IsNullOrEmpty(databaseFileName))
            {
                throw new ArgumentNullException("databaseFileName");
            }
            if (String.IsNullOrEmpty(xmlDirectoryName))
            {
                throw new ArgumentNullException("xmlDirectoryName");
            }
            if (customerPersistence == null)
            {
                throw new ArgumentNullException("customerPersistence");
            }
            if (optionsPersistence == null)
            {
                throw new ArgumentNullException("optionsPersistence");
            }
            if (inventoryPersistence == null)
            {
                throw new ArgumentNullException("inventoryPersistence");
            }

            // These must be assigned before ConnectionString is built and before
            // PaymentMethodCount runs below, because every query reads the connection string.
            DatabaseFileName = databaseFileName;
            XmlDirectoryName = xmlDirectoryName;

            // The folder is created up front so AddBase can write order files without checking for
            // it each time.
            if (!Directory.Exists(xmlDirectoryName))
            {
                Directory.CreateDirectory(xmlDirectoryName);
            }

            // The |DataDirectory| token is resolved by the provider against the application's data
            // directory, so databaseFileName is taken relative to that folder rather than to the
            // working directory.
            this.ConnectionString = @"Data Source=|DataDirectory|" + databaseFileName;

            // Seeding happens only when the table holds no rows at all; once a user has any
            // method, the three defaults are never re-added, even if some were removed.
            if (this.PaymentMethodCount() == 0)
            {
                var paymentMethods = new List<string>()
                {
                    CommonResources.PaymentMethod_Cash,
                    CommonResources.PaymentMethod_Credit,
                    CommonResources.PaymentMethod_Debit
                };

                // One connection is shared across the three inserts rather than opening one per
                // method through the public overload.
                using (var connection = new SQLiteConnection(this.ConnectionString))
                {
                    connection.Open();

                    foreach (var item in paymentMethods)
                    {
                        AddPaymentMethod(item, connection);
                    }

                    connection.Close();
                }
            }
        }

        public string DatabaseFileName { get; private set; }

        public string ConnectionString { get; private set; }

        public string XmlDirectoryName { get; private set; }

        #region TransactionPersistenceBase

        /// <summary>
        /// Writes the order's summary row, copies the new rowid into order.Id, and then serializes
        /// the whole order to "&lt;id&gt;.xml". Both steps are needed, because GetOrder reads only
        /// the file while GetSummaries reads only the row.
        /// </summary>
        protected override long AddBase(Order order)
        {
            long id;

            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                // The paid column encodes payment status. A credit order of total 50 stores owed
                // 50 and paid 0. A cash order of 50 stores owed 50 and paid 50, so owed minus paid
                // is the amount still due.
                SQL.InsertInto("Transactions")
                    .Column("owed", SQL.ToDatabaseFormat().DecimalToDatabase(order.Total))
                    .Column("paid", SQL.ToDatabaseFormat().DecimalToDatabase(order.IsOnCredit ? 0 : order.Total))
                    .Column("datecreated", SQL.ToDatabaseFormat().DateTimeToDatabase(order.DateCreated))
                    .Column("customerid", order.CustomerId)
                    .Column("ishidden", SQL.ToDatabaseFormat().BoolToDatabase(order.IsHidden))
                    .Column("number", order.Number)
                    .Column("type", (int)TransactionType.Order)
                    .Column("notes", order.Notes)
                    .Column("privatenotes", order.PrivateNotes)
                    .Column("paymentmethod", order.PaymentMethod)
                    .Column("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(order.LastModified))
                    .ExecuteWith(connection);

                // LastInsertRowId is read on the same connection that ran the insert, and is
                // assigned to the order before serializing so the XML contains the id.
                id = connection.LastInsertRowId;
                order.Id = id;

                connection.Close();
            }

            var serializer = new XmlSerializer(typeof(Order));
            // The invariant culture keeps the file name as plain digits, for example 17.xml,
            // whatever the user's locale. GetOrder and DeleteOrderBase build the same name.
            using (var stream = File.Create(Path.Combine(this.XmlDirectoryName, order.Id.ToString(CultureInfo.InvariantCulture) + ".xml")))
            {
                serializer.Serialize(stream, order);
            }

            return id;
        }

        /// <summary>
        /// Rewrites every column of the row matched by order.Id and then replaces the XML file. The
        /// order must already have been added, or neither the WHERE clause nor the file name finds
        /// it.
        /// </summary>
        protected override void UpdateBase(Order order)
        {
            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();
                // Every column is set again from the order, with paid recomputed from IsOnCredit.
                // Switching an order from credit to cash therefore moves paid from 0 to the total.
                SQL.Update("Transactions")
                    .Set("owed", SQL.ToDatabaseFormat().DecimalToDatabase(order.Total))
                    .Set("paid", SQL.ToDatabaseFormat().DecimalToDatabase(order.IsOnCredit ? 0 : order.Total))
                    .Set("datecreated", SQL.ToDatabaseFormat().DateTimeToDatabase(order.DateCreated))
                    .Set("customerid", order.CustomerId)
                    .Set("ishidden", SQL.ToDatabaseFormat().BoolToDatabase(order.IsHidden))
                    .Set("number", order.Number)
                    .Set("type", (int)TransactionType.Order)
                    .Set("notes", order.Notes)
                    .Set("privatenotes", order.PrivateNotes)
                    .Set("paymentmethod", order.PaymentMethod)
                    .Set("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(order.LastModified))
                    .WhereEquals("rowid", order.Id)
                    .ExecuteWith(connection);

                connection.Close();
            }

            var serializer = new XmlSerializer(typeof(Order));
            // File.Create truncates an existing file, so the old XML is fully replaced, not
            // merged.
            using (var stream = File.Create(Path.Combine(this.XmlDirectoryName, order.Id.ToString(CultureInfo.InvariantCulture) + ".xml")))
            {
                serializer.Serialize(stream, order);
            }
        }

        /// <summary>
        /// Payments live only in the table; no XML file is written, and GetPayment rebuilds them
        /// from the row. The returned rowid is not copied onto the payment object.
        /// </summary>
        protected override long AddBase(Payment payment)
        {
            long id;

            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                // A payment owes nothing and records its amount as paid, so in owed minus paid it
                // reduces the customer's balance.
                SQL.InsertInto("Transactions")
                    .Column("owed", 0m)
                    .Column("paid", payment.Amount)
                    .Column("datecreated", SQL.ToDatabaseFormat().DateTimeToDatabase(payment.DateCreated))
                    .Column("customerid", payment.CustomerId)
                    .Column("ishidden", false)
                    .Column("number", payment.Number)
                    .Column("type", TransactionType.Payment)
                    .Column("notes", payment.Notes)
                    .Column("privatenotes", payment.PrivateNotes)
                    .Column("paymentmethod", payment.PaymentMethod)
                    .Column("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(payment.LastModified))
                    .ExecuteWith(connection);

                id = connection.LastInsertRowId;

                connection.Close();
            }

            return id;
        }

        /// <summary>
        /// Overwrites every column of the payment's row, matched by rowid, keeping owed at 0 and
        /// ishidden false.
        /// </summary>
        protected override void UpdateBase(Payment payment)
        {
            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();
                SQL.Update("Transactions")
                    .Set("owed", 0m)
                    .Set("paid", payment.Amount)
                    .Set("datecreated", SQL.ToDatabaseFormat().DateTimeToDatabase(payment.DateCreated))
                    .Set("customerid", payment.CustomerId)
                    .Set("ishidden", false)
                    .Set("number", payment.Number)
                    .Set("type", TransactionType.Payment)
                    .Set("notes", payment.Notes)
                    .Set("privatenotes", payment.PrivateNotes)
                    .Set("paymentmethod", payment.PaymentMethod)
                    .Set("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(payment.LastModified))
                    .WhereEquals("rowid", payment.Id)
                    .ExecuteWith(connection);

                connection.Close();
            }
        }

        /// <summary>
        /// Removes the row first and then the order's XML file. File.Delete does not throw when the
        /// file is already absent, but it does throw if the folder is missing.
        /// </summary>
        protected override void DeleteOrderBase(long orderId)
        {
            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();
                SQL.DeleteFrom("Transactions")
                    .WhereEquals("rowid", orderId)
                    .ExecuteWith(connection);

                connection.Close();
            }
            File.Delete(Path.Combine(this.XmlDirectoryName, orderId.ToString(CultureInfo.InvariantCulture) + ".xml"));
        }

        /// <summary>
        /// Reads the order solely from its XML file. A missing file is reported as
        /// ItemNotFoundException, even if a row with that id still exists.
        /// </summary>
        public override Order GetOrder(long id)
        {
            Order order = null;
            string fileName = Path.Combine(this.XmlDirectoryName, id.ToString(CultureInfo.InvariantCulture) + ".xml");
            if (!File.Exists(fileName))
            {
                throw new ItemNotFoundException(id);
            }
            var serializer = new XmlSerializer(typeof(Order));
            using (var stream = File.OpenRead(fileName))
            using (var xmlReader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // The as cast yields null rather than throwing if the deserialized object is not
                // an Order.
                order = serializer.Deserialize(xmlReader) as Order;
            }

            return order;
        }

        /// <summary>
        /// Looks the row up by rowid and accepts it only when its type is Payment. An id that
        /// belongs to an order therefore ends in ItemNotFoundException, just like an id with no
        /// row.
        /// </summary>
        public override Payment GetPayment(long id)
        {
            Payment payment = null;
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                using (SQLiteCommand currentCommand = connection.CreateCommand())
                {
                    currentCommand.CommandType = CommandType.Text;
                    currentCommand.CommandText =
                        "SELECT rowid, owed, paid, datecreated, customerid, ishidden, number, type, notes, privatenotes, paymentmethod, lastmodified FROM Transactions " +
                        "WHERE rowid = @id;";
                    currentCommand.Parameters.Add(new SQLiteParameter("@id", id));

                    ICollection<TransactionSummary> partialItems;
                    using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                    {
                        partialItems = ParseItems(reader);
                    }

                    // Because rowid is unique, at most one row comes back; the type check keeps an
                    // order row from being turned into a payment.
                    if (partialItems.Count > 0 && partialItems.FirstOrDefault().TransactionType == TransactionType.Payment)
                    {
                        var paymentSummary = partialItems.FirstOrDefault();
                        // Amount is taken from the paid column, mirroring how AddBase(Payment)
                        // stored it.
                        payment =
                            new Payment()
                            {
                                Id = paymentSummary.Id,
                                CustomerId = paymentSummary.CustomerId,
                                Amount = paymentSummary.Paid,
                                DateCreated = paymentSummary.DateCreated,
                                Number = paymentSummary.Number,
                                Notes = paymentSummary.Notes,
                                PrivateNotes = paymentSummary.PrivateNotes,
                                PaymentMethod = paymentSummary.PaymentMethod,
                                LastModified = paymentSummary.LastModified
                            };
                    }
                }

                connection.Close();
            }

            if (payment == null)
            {
                throw new ItemNotFoundException(id);
            }

            return payment;
        }

        protected override void DeletePaymentBase(long paymentId)
        {
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();
                SQL.DeleteFrom("Transactions")
                    .WhereEquals("rowid", paymentId)
                    .ExecuteWith(connection);

                connection.Close();
            }
        }

        /// <summary>
        /// Returns the summary row for any transaction type. It then looks up the customer's name,
        /// since the table stores only the customer id.
        /// </summary>
        public override TransactionSummary GetSummary(long id)
        {
            TransactionSummary summary = null;
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                using (SQLiteCommand currentCommand = connection.CreateCommand())
                {
                    currentCommand.CommandType = CommandType.Text;
                    currentCommand.CommandText =
                        "SELECT rowid, owed, paid, datecreated, customerid, ishidden, number, type, notes, privatenotes, paymentmethod, lastmodified FROM Transactions " +
                        "WHERE rowid = @id;";
                    currentCommand.Parameters.Add(new SQLiteParameter("@id", id));

                    using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                    {
                        summary = ParseItems(reader).FirstOrDefault();
                    }
                }

                connection.Close();
            }
            if (summary == null)
            {
                throw new ItemNotFoundException(id);
            }

            // A CustomerId of 0 is treated as "no customer", and the name is left unset rather
            // than looked up.
            if (summary.CustomerId != 0)
            {
                summary.CustomerName = this.CustomerPersistence.GetSummary(summary.CustomerId).Name;
            }

            return summary;
        }

        /// <summary>
        /// Returns one page of summaries, newest first, filtered by WhereClause. Customer names are
        /// filled in afterwards through a batch-mode customer persistence.
        /// </summary>
        public override ICollection<TransactionSummary> GetSummaries(TransactionSearchOptions options, long pageNumber)
        {
            var items = new List<TransactionSummary>();
            long itemsPerPage = options.ItemsPerPage;
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                using (SQLiteCommand currentCommand = connection.CreateCommand())
                {
                    currentCommand.CommandType = CommandType.Text;
                    currentCommand.CommandText =
                        "SELECT rowid, owed, paid, datecreated, customerid, ishidden, number, type, notes, privatenotes, paymentmethod, lastmodified FROM Transactions " +
                        WhereClause(options) +
                        "ORDER BY datecreated DESC LIMIT @limit OFFSET @offset;";
                    currentCommand.Parameters.Add(new SQLiteParameter("@limit", itemsPerPage));
                    // Page numbers start at 0. With 20 items per page, page 0 gives OFFSET 0, and
                    // page 2 gives OFFSET 40, which is rows 41 to 60.
                    currentCommand.Parameters.Add(new SQLiteParameter("@offset", itemsPerPage * pageNumber));
                    // The date parameters are always added because WhereClause always refers to
                    // @fromdate and @todate. Since the parameters are named, the order they are
                    // added in does not matter.
                    currentCommand.Parameters.AddRange(DateParameters(options));
                    // The customer parameter is added only when the clause mentions @customerid.
                    // This matches WhereTextParameter, which returns null otherwise.
                    if (options.SpecifiesCustomerId)
                    {
                        currentCommand.Parameters.Add(WhereTextParameter(options));
                    }

                    using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                    {
                        items = ParseItems(reader);
                    }
                }

                connection.Close();
            }

            // BatchMode wraps all the per-item customer lookups in one disposable scope. It is
            // disposed when the loop ends.
            using (var customerPersistence = this.CustomerPersistence.BatchMode())
            {
                foreach (var item in items)
                {
                    if (item.CustomerId != 0)
                    {
                        var customer = customerPersistence.GetSummary(item.CustomerId);
                        item.CustomerName = customer.Name;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Counts rows under the same WHERE clause that GetSummaries uses, without LIMIT or OFFSET.
        /// Callers can therefore derive the page count, for example 45 rows at 20 per page gives 3
        /// pages.
        /// </summary>
        public override long GetCount(TransactionSearchOptions options)
        {
            long count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                using (SQLiteCommand currentCommand = connection.CreateCommand())
                {
                    currentCommand.CommandType = CommandType.Text;
                    currentCommand.CommandText = "SELECT COUNT(*) FROM Transactions " + WhereClause(options) + ";";
                    if (options.SpecifiesCustomerId)
                    {
                        currentCommand.Parameters.Add(WhereTextParameter(options));
                    }
                    currentCommand.Parameters.AddRange(DateParameters(options));
                    using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // SQLite returns COUNT(*) as a 64-bit integer, so the as long? cast
                            // succeeds. Read always yields one row for an aggregate, even when the
                            // table is empty.
                            count = (reader[0] as long?).Value;
                        }
                    }
                }
                connection.Close();
            }

            return count;
        }

        /// <summary>
        /// Queried afresh on every get. Names come back in whatever order SQLite returns them,
        /// since there is no ORDER BY.
        /// </summary>
        public override ICollection<string> PaymentMethods
        {
            get
            {
                var paymentMethods = new List<string>();
                using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
                {
                    connection.Open();

                    using (SQLiteCommand currentCommand = connection.CreateCommand())
                    {
                        currentCommand.CommandType = CommandType.Text;
                        currentCommand.CommandText = "SELECT name FROM PaymentMethods;";

                        using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var paymentMethod = reader["name"].ToString();
                                paymentMethods.Add(paymentMethod);
                            }
                        }
                    }

                    connection.Close();
                }
                return paymentMethods;
            }
        }

        /// <summary>
        /// Used only by the constructor to decide whether the default payment methods need seeding.
        /// </summary>
        private long PaymentMethodCount()
        {
            long count = 0;
            using (SQLiteConnection connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();

                using (SQLiteCommand currentCommand = connection.CreateCommand())
                {
                    currentCommand.CommandType = CommandType.Text;
                    currentCommand.CommandText = "SELECT COUNT(*) FROM PaymentMethods;";

                    using (SQLiteDataReader reader = currentCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            count = (reader[0] as long?).Value;
                        }
                    }
                }

                connection.Close();
            }
            return count;
        }

        /// <summary>
        /// The public path opens a connection and delegates to the static overload, which the
        /// constructor also uses for seeding.
        /// </summary>
        public override void AddPaymentMethod(string paymentMethod)
        {
            using (var connection = new SQLiteConnection(this.ConnectionString))
            {
                connection.Open();
                AddPaymentMethod(paymentMethod, connection);
                connection.Close();
            }
        }

        private static void AddPaymentMethod(string paymentMethod, SQLiteConnection connection)
        {
            // Null, empty or whitespace-only names are dropped silently instead of being stored.
            if (String.IsNullOrWhiteSpace(paymentMethod))
            {
                return;
            }

            // INSERT OR IGNORE makes SQLite skip the row without error when it would violate a
            // table constraint. Adding a name that is already constrained as present is then a
            // no-op.
            SQL.InsertInto("PaymentMethods").Or("Ignore")
                .Column("name", paymentMethod)
                .ExecuteWith(connection);
        }

        /// <summary>
        /// Turns every row of a Transactions query into a TransactionSummary. It expects the twelve
        /// columns selected by the queries above, under those exact names.
        /// </summary>
        private static List<TransactionSummary> ParseItems(SQLiteDataReader reader)
        {
            var items = new List<TransactionSummary>();

            while (reader.Read())
            {
                // The as long? casts yield null for a NULL or non-integer value. The .Value calls
                // below then throw InvalidOperationException, so rowid, customerid and type must
                // hold integers.
                long? id = reader["rowid"] as long?;
                long? customerId = reader["customerid"] as long?;
                long? type = reader["type"] as long?;
                var item = new TransactionSummary
                {
                    Id = id.Value,
                    DateCreated = SQL.FromDatabaseFormat().DatabaseToDateTime(reader["datecreated"]),
                    Owed = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["owed"]),
                    Paid = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["paid"]),
                    CustomerId = customerId.Value,
                    Number = reader["number"] as string,
                    IsHidden = SQL.FromDatabaseFormat().DatabaseToBool(reader["ishidden"]),
                    TransactionType = (TransactionType)type.Value,
                    Notes = reader["notes"] as string,
                    PrivateNotes = reader["privatenotes"] as string,
                    PaymentMethod = reader["paymentmethod"] as string,
                    LastModified = SQL.FromDatabaseFormat().DatabaseToNullableDateTime(reader["lastmodified"])
                };
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Always restricts by the inclusive date range, then adds an optional customer filter and
        /// hides hidden rows unless ShowHidden is set. Each fragment ends in a space so the next
        /// text, such as ORDER BY, can be appended directly.
        /// </summary>
        private static string WhereClause(TransactionSearchOptions options)
        {
            // Because this clause is always present, every caller must supply both @fromdate and
            // @todate, which DateParameters does.
            string clause = "WHERE datecreated >= @fromdate AND datecreated <= @todate ";

            if (options.SpecifiesCustomerId)
            {
                clause += "AND customerid = @customerid ";
            }

            // With ShowHidden false, the text becomes "... AND ishidden = 0 ", which matches the
            // value BoolToDatabase stores for false only if it stores 0.
            if (!options.ShowHidden)
            {
                clause += "AND ishidden = 0 ";
            }

            return clause;
        }

        /// <summary>
        /// Returns null when no customer is specified, so callers add it only behind the same
        /// SpecifiesCustomerId check.
        /// </summary>
        private static SQLiteParameter WhereTextParameter(TransactionSearchOptions options)
        {
            if (options.SpecifiesCustomerId)
            {
                return new SQLiteParameter("@customerid", options.CustomerId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the two range parameters, formatted the same way datecreated is stored, so the
        /// &gt;= and &lt;= comparisons line up with stored values.
        /// </summary>
        private static SQLiteParameter[] DateParameters(TransactionSearchOptions options)
        {
            // A missing From date falls back to the options' default lower bound, so the range is
            // always closed at both ends.
            DateTime fromDate = options.FromDate ?? TransactionSearchOptions.DefaultFromDate;
            // A To date counts to the end of its day, as a date picker hands on its midnight.
            DateTime toDate = options.ToDate.HasValue ? options.ToDate.Value.Date.AddTicks(TimeSpan.TicksPerDay - 1) : TransactionSearchOptions.DefaultToDate;

            // A ToDate at any time on a day becomes that day's final tick, 23:59:59.9999999. A
            // missing ToDate uses DefaultToDate unchanged.
            return new[] {
                new SQLiteParameter("@fromdate", SQL.ToDatabaseFormat().DateTimeToDatabase(fromDate)),
                new SQLiteParameter("@todate", SQL.ToDatabaseFormat().DateTimeToDatabase(toDate))
            };
        }

        #endregion
    }
}
