/*
 * Stores customers, customer categories and each customer's email addresses, phone numbers and
 * postal addresses in a SQLite database file. Each public read and each write override opens its
 * own connection from ConnectionString, passes it to helpers that build a command, bind one
 * object's values and run it, then closes it. The write helpers come in pairs, a command factory
 * and a DoInsert or DoUpdate that binds and executes, so one prepared command can be reused across
 * rows. Reads build a customer from its Customers row, then load its category and child lists on
 * the same open connection. Updating a customer also reconciles its child rows: items with Id 0
 * are inserted, other items are updated, and stored rows no longer in the collections are deleted.
 */
using System.Data.SQLite;
using System;
using Inventory.SQLite;
using System.Data;
using Inventory.Common;
using Inventory.Common.CustomerInformation;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventory.Persistence.SingleUser
{
    /// <summary>
    /// A customer persistence implemntation that uses a sqlite database file.
    /// </summary>
    public sealed class CustomerPersistence : CustomerPersistenceBase
    {
        /// <summary>
        /// Gets the name of the database file name in use.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the connection string in use.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerPersistence" /> class.
        /// </summary>
        /// <param name="databaseFileName">The database file name.</param>
        public CustomerPersistence(string databaseFileName)
        {
            // Empty names are rejected along with null, because the name is appended straight onto
            // the data-directory token to form the connection string.
            if (string.IsNullOrEmpty(databaseFileName))
                throw new ArgumentNullException("databaseFileName", "Database filename cannot be null or empty.");
            FileName = databaseFileName;
            // The SQLite provider replaces the |DataDirectory| token with the application's data
            // directory, so the file name is resolved relative to that folder.
            ConnectionString = "Data Source=|DataDirectory|" + databaseFileName;
            // The constructor already reads and may write the database, so the file and its tables
            // must be usable when the object is created. Category id 1 is treated as the default
            // category; on every path DefaultCustomerCategory is set before the constructor
            // returns.
            if (DefaultCategoryExists())
            {
                DefaultCustomerCategory = GetCategory(1);
            }
            else
            {
                // The same instance handed to Save becomes DefaultCustomerCategory, so whatever
                // Save writes back to it is what later callers see.
                CustomerCategory create = CustomerCategory.Default;
                Save(create);
                DefaultCustomerCategory = create;
            }
        }

        /// <summary>
        /// The customer row goes in first because its new rowid is the customerid every child row
        /// needs. Each child then gets its own freshly built insert command, and its Id is
        /// overwritten with the rowid SQLite assigned to it.
        /// </summary>
        protected override long AddBase(Customer customer)
        {
            // Starts at 0 only to satisfy definite assignment; the insert inside the using block
            // always replaces it before it is returned.
            long key = 0;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (var insertCommand = InsertCommand(conn))
                {
                    key = DoInsert(insertCommand, customer);
                }
                // Writing the new rowids back into the child objects matters later: UpdateBase
                // treats a nonzero Id as an existing row, so these children are updated instead of
                // inserted again on the next save.
                foreach (var email in customer.EmailAddresses)
                {
                    using (var emailCmd = InsertEmailCommand(conn))
                    {
                        email.Id = DoInsert(emailCmd, key, email);
                    }
                }
                foreach (var phone in customer.PhoneNumbers)
                {
                    using (var phoneCmd = InsertPhoneCommand(conn))
                    {
                        phone.Id = DoInsert(phoneCmd, key, phone);
                    }
                }
                foreach (var address in customer.Addresses)
                {
                    using (var addressCmd = InsertAddressCommand(conn))
                    {
                        address.Id = DoInsert(addressCmd, key, address);
                    }
                }
                conn.Close();
            }
            return key;
        }

        /// <summary>
        /// Unlike the customer insert, this one builds a one-shot statement with the values inlined
        /// into the builder, because only one row is written.
        /// </summary>
        protected override long AddBase(CustomerCategory category)
        {
            long key;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                SQL.InsertInto("CustomerCategories")
                    .Column("name", category.Name)
                    .Column("defaultdiscountrate", SQL.ToDatabaseFormat().DecimalToDatabase(category.DefaultDiscountRate))
                    .Column("defaulttaxexempt", SQL.ToDatabaseFormat().BoolToDatabase(category.DefaultTaxExempt))
                    .Column("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(category.LastModified))
                        .ExecuteWith(conn);
                // LastInsertRowId belongs to the connection, so it must be read on this same
                // connection straight after the insert, before anything else writes through it.
                key = conn.LastInsertRowId;
                conn.Close();
            }
            return key;
        }

        /// <summary>
        /// Updates the Customers row by customer.Id, then handles phone numbers, emails and
        /// addresses in turn. For each kind, items with Id 0 are inserted and given their new
        /// rowid, and the others are updated by rowid. Then the delete pass removes stored rows the
        /// collection no longer holds. For example, with phones 4 and 5 stored and a collection
        /// holding 5 plus a new item, 5 is updated, the new item becomes 9, and the delete pass
        /// removes 4.
        /// </summary>
        protected override void UpdateBase(Customer customer)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (var updateCmd = UpdateCommand(conn))
                {
                    DoUpdate(updateCmd, customer);
                }
                foreach (var phone in customer.PhoneNumbers)
                {
                    if (phone.Id == 0)
                    {
                        using (var phoneCmd = InsertPhoneCommand(conn))
                        {
                            phone.Id = DoInsert(phoneCmd, customer.Id, phone);
                        }
                    }
                    else
                    {
                        using (var phoneCmd = UpdatePhoneCommand(conn))
                        {
                            DoUpdate(phoneCmd, phone);
                        }
                    }
                }
                // Runs after the inserts, so newly added rows are already carrying their new Ids
                // and are kept by the comparison.
                DeleteOldPhoneNumbers(customer, conn);

                foreach (var email in customer.EmailAddresses)
                {
                    if (email.Id == 0)
                    {
                        using (var emailCmd = InsertEmailCommand(conn))
                        {
                            email.Id = DoInsert(emailCmd, customer.Id, email);
                        }
                    }
                    else
                    {
                        using (var emailCmd = UpdateEmailCommand(conn))
                        {
                            DoUpdate(emailCmd, email);
                        }
                    }
                }
                DeleteOldEmails(customer, conn);

                foreach (var address in customer.Addresses)
                {
                    if (address.Id == 0)
                    {
                        using (var addressCmd = InsertAddressCommand(conn))
                        {
                            address.Id = DoInsert(addressCmd, customer.Id, address);
                        }
                    }
                    else
                    {
                        using (var addressCmd = UpdateAddressCommand(conn))
                        {
                            DoUpdate(addressCmd, address);
                        }
                    }
                }
                DeleteOldAddresses(customer, conn);
                conn.Close();
            }
        }

        /// <summary>
        /// Works on a connection the caller has opened and leaves it open. All of the customer's
        /// stored address rowids are read first. Those that match no Id in customer.Addresses are
        /// collected, and only after the reader is disposed are they deleted one at a time, so no
        /// row is removed while the reader is still walking the result.
        /// </summary>
        internal static void DeleteOldAddresses(Customer customer, SQLiteConnection openConnection)
        {
            List<long> ids = new List<long>();
            using (var selectCmd = openConnection.CreateCommand())
            {
                selectCmd.CommandType = CommandType.Text;
                selectCmd.CommandText = "SELECT rowid FROM Addresses WHERE customerid = @customerid;";
                selectCmd.Parameters.Add(new SQLiteParameter("@customerid", customer.Id));
                using (var reader = selectCmd.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        // SQLite rowids are 64-bit integers, which the provider returns as long,
                        // so the cast yields a value for every row read here.
                        long? id = reader["rowid"] as long?;
                        // A count of zero means no address object holds this rowid. For example,
                        // stored rowids 3 and 7 with objects whose Ids are 7 and 0 collect only 3.
                        if (customer.Addresses.Count(c => c.Id == id.Value) == 0)
                        {
                            ids.Add(id.Value);
                        }
                    }
                }
            }
            using (var deleteCmd = openConnection.CreateCommand())
            {
                deleteCmd.CommandType = CommandType.Text;
                deleteCmd.CommandText = "DELETE FROM Addresses WHERE rowid = @id;";
                foreach (var id in ids)
                {
                    // One delete command is reused for every id; clearing first keeps exactly one
                    // @id binding per execution.
                    deleteCmd.Parameters.Clear();
                    deleteCmd.Parameters.Add(new SQLiteParameter("@id", id));
                    deleteCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same read-then-delete pattern as DeleteOldAddresses, applied to the Emails table and
        /// compared against customer.EmailAddresses.
        /// </summary>
        internal static void DeleteOldEmails(Customer customer, SQLiteConnection openConnection)
        {
            List<long> ids = new List<long>();
            using (var selectCmd = openConnection.CreateCommand())
            {
                selectCmd.CommandType = CommandType.Text;
                selectCmd.CommandText = "SELECT rowid FROM Emails WHERE customerid = @customerid;";
                selectCmd.Parameters.Add(new SQLiteParameter("@customerid", customer.Id));
                using (var reader = selectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long? id = reader["rowid"] as long?;
                        if (customer.EmailAddresses.Count(c => c.Id == id.Value) == 0)
                        {
                            ids.Add(id.Value);
                        }
                    }
                }
            }
            using (var deleteCmd = openConnection.CreateCommand())
            {
                deleteCmd.CommandType = CommandType.Text;
                deleteCmd.CommandText = "DELETE FROM Emails WHERE rowid = @id;";
                foreach (var id in ids)
                {
                    deleteCmd.Parameters.Clear();
                    deleteCmd.Parameters.Add(new SQLiteParameter("@id", id));
                    deleteCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same read-then-delete pattern as DeleteOldAddresses, applied to the PhoneNumbers table
        /// and compared against customer.PhoneNumbers.
        /// </summary>
        internal static void DeleteOldPhoneNumbers(Customer customer, SQLiteConnection openConnection)
        {
            List<long> ids = new List<long>();
            using (var selectCmd = openConnection.CreateCommand())
            {
                selectCmd.CommandType = CommandType.Text;
                selectCmd.CommandText = "SELECT rowid FROM PhoneNumbers WHERE customerid = @customerid;";
                selectCmd.Parameters.Add(new SQLiteParameter("@customerid", customer.Id));
                using (var reader = selectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long? id = reader["rowid"] as long?;
                        if (customer.PhoneNumbers.Count(c => c.Id == id.Value) == 0)
                        {
                            ids.Add(id.Value);
                        }
                    }
                }
            }
            using (var deleteCmd = openConnection.CreateCommand())
            {
                deleteCmd.CommandType = CommandType.Text;
                deleteCmd.CommandText = "DELETE FROM PhoneNumbers WHERE rowid = @id;";
                foreach (var id in ids)
                {
                    deleteCmd.Parameters.Clear();
                    deleteCmd.Parameters.Add(new SQLiteParameter("@id", id));
                    deleteCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rewrites every stored column of the category from the object, matching the row by
        /// category.Id formatted as invariant-culture text.
        /// </summary>
        protected override void UpdateBase(CustomerCategory category)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                SQL.Update("CustomerCategories")
                    .Set("name" , category.Name)
                    .Set("defaultdiscountrate", SQL.ToDatabaseFormat().DecimalToDatabase(category.DefaultDiscountRate))
                    .Set("defaulttaxexempt", SQL.ToDatabaseFormat().BoolToDatabase(category.DefaultTaxExempt))
                    .Set("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(category.LastModified))
                    .WhereEquals("rowid", category.Id.ToString(CultureInfo.InvariantCulture))
                    .ExecuteWith(conn);
                conn.Close();
            }
        }

        /// <summary>
        /// The private overload signals a missing customer with null, and this public entry turns
        /// that into ItemNotFoundException once the connection is closed. A customer row pointing
        /// at a missing category still surfaces as the ArgumentException thrown by the private
        /// overload.
        /// </summary>
        public override Customer GetCustomer(long id)
        {
            Customer c = null;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                c = GetCustomer(id, conn);
                conn.Close();
            }
            if (c == null)
            {
                throw new ItemNotFoundException(id);
            }
            return c;
        }

        /// <summary>
        /// Loads in three stages on one connection. The Customers row is read first, yielding the
        /// customer and its category id, then the category, then addresses, emails and phone
        /// numbers are appended to the customer's collections. Null is returned only when no
        /// Customers row exists.
        /// </summary>
        private static Customer GetCustomer(long id, SQLiteConnection openConnection)
        {
            Customer c = null;
            long categoryId;
            using (var selectCmd = GetCustomerCommand(openConnection))
            {
                c = GetCustomerUsingCommand(selectCmd, id, out categoryId);
            }
            if (c == null)
            {
                return null;
            }
            // Loaded after the customer reader has been disposed. A NULL categoryid arrives here
            // as 0 and then throws below, unless a category with id 0 exists.
            c.Category = GetCategory(categoryId, openConnection);
            if (c.Category == null)
            {
                throw new ArgumentException("Specified customer has invalid Category ID", "id");
            }
            // The child queries have no ORDER BY, so items come back in whatever order SQLite
            // returns them.
            using (var addressCmd = GetAddressesCommand(openConnection))
            {
                    foreach (var address in GetAddressesUsingCommand(addressCmd, id))
                    {
                        c.Addresses.Add(address);
                    }
                }
                using (var emailCmd = GetEmailsCommand(openConnection))
                {
                    foreach (var email in GetEmailsUsingCommand(emailCmd, id))
                    {
                        c.EmailAddresses.Add(email);
                    }
                }
                using (var phoneCmd = GetPhoneNumbersCommand(openConnection))
                {
                    foreach (var phone in GetPhoneNumbersUsingCommand(phoneCmd, id))
                    {
                        c.PhoneNumbers.Add(phone);
                    }
                }
            return c;
        }

        /// <summary>
        /// Reads only the name and number columns. No category or child rows are loaded, so this is
        /// a lighter lookup than GetCustomer and throws the same ItemNotFoundException when the row
        /// is missing.
        /// </summary>
        public override CustomerSummary GetSummary(long id)
        {
            CustomerSummary summary;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (var cmd = GetSummaryCommand(conn))
                {
                    summary = GetSummaryUsingCommand(cmd, id);
                }

                conn.Close();
            }
            if (summary == null)
            {
                throw new ItemNotFoundException(id);
            }
            return summary;
        }

        /// <summary>
        /// Public form of the category lookup: the private overload returns null for a missing row,
        /// and this method converts that into ItemNotFoundException.
        /// </summary>
        public override CustomerCategory GetCategory(long id)
        {
            CustomerCategory category;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                category = GetCategory(id, conn);

                conn.Close();
            }
            if (category == null)
            {
                throw new ItemNotFoundException(id);
            }
            return category;
        }

        /// <summary>
        /// Reads one category by categoryid on the caller's open connection and returns null when
        /// no row matches. That null is what lets DefaultCategoryExists and GetCustomer test for a
        /// missing category without catching exceptions.
        /// </summary>
        private static CustomerCategory GetCategory(long id, SQLiteConnection openConnection)
        {
            CustomerCategory category = null;
            using (var selectCmd = openConnection.CreateCommand())
            {
                selectCmd.CommandType = CommandType.Text;
                selectCmd.CommandText = "SELECT name, defaultdiscountrate, defaulttaxexempt, lastmodified FROM CustomerCategories WHERE categoryid = @id;";
                selectCmd.Parameters.Add(new SQLiteParameter("@id", id.ToString(CultureInfo.InvariantCulture)));
                using (var reader = selectCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        category = new CustomerCategory
                        {
                            Id = id,
                            Name = reader["name"].ToString(),
                            DefaultDiscountRate = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["defaultdiscountrate"]),
                            DefaultTaxExempt = SQL.FromDatabaseFormat().DatabaseToBool(reader["defaulttaxexempt"]),
                            LastModified = SQL.FromDatabaseFormat().DatabaseToNullableDateTime(reader["lastmodified"])
                        };
                    }
                }
            }
            return category;
        }

        /// <summary>
        /// Phone search runs only when SearchBy is PhoneNumber and there is text to search. Any
        /// other combination searches by name or number, including an empty text with a phone
        /// search mode.
        /// </summary>
        public override ICollection<Customer> GetCustomers(CustomerSearchOptions options, long pageNumber)
        {
            if (options.SearchBy == CustomerSearchBy.NameOrNumber || string.IsNullOrEmpty(options.SearchText))
            {
                return GetCustomersByNameOrNumber(options, pageNumber);
            }
            else
            {
                return GetCustomersByPhoneNumber(options, pageNumber);
            }
        }

        /// <summary>
        /// Paging happens in SQL: pageNumber is zero-based and the offset is ItemsPerPage times
        /// pageNumber. For example, 20 per page and page 2 skip 40 rows and return rows 41 to 60.
        /// The hidden filter is part of the WHERE clause, so a page is short only at the end of the
        /// results. The query has no ORDER BY, so page boundaries follow SQLite's return order.
        /// </summary>
        private ICollection<Customer> GetCustomersByNameOrNumber(CustomerSearchOptions options, long pageNumber)
        {
            List<Customer> customers = new List<Customer>();
            List<long> ids = new List<long>();
            long pageLimit = options.ItemsPerPage;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (var selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = "SELECT customerid FROM Customers ";
                    if (!string.IsNullOrEmpty(options.SearchText))
                    {
                        // The trimmed text is wrapped in % signs for a substring match, so "  smi
                        // " becomes "%smi%". Any % or _ typed by the user also acts as a LIKE
                        // wildcard, and SQLite's LIKE ignores ASCII case by default.
                        string searchText = "%" + options.SearchText.Trim() + "%";
                        selectCommand.CommandText += "WHERE (name LIKE @partialname OR number LIKE @partialname) ";
                        selectCommand.Parameters.Add(new SQLiteParameter("@partialname", searchText));
                        // The hidden filter is joined with AND only when a WHERE already exists;
                        // the branch below starts its own WHERE. Every fragment ends in a space so
                        // the LIMIT clause can be appended directly.
                        if (!options.ShowHidden)
                        {
                            selectCommand.CommandText += "AND ishidden = 0 ";
                        }
                    }
                    else if (!options.ShowHidden)
                    {
                        selectCommand.CommandText += "WHERE ishidden = 0 ";
                    }
                    selectCommand.CommandText += "LIMIT @limit OFFSET @offset;";
                    selectCommand.Parameters.Add(new SQLiteParameter("@limit", pageLimit));
                    selectCommand.Parameters.Add(new SQLiteParameter("@offset", pageLimit * pageNumber));

                    using (var reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long? id = reader["customerid"] as long?;
                            if (id.HasValue)
                            {
                                ids.Add(id.Value);
                            }
                        }
                    }
                }

                // Full customers are loaded only after the id reader has closed, reusing the same
                // connection for each per-customer query.
                foreach(var id in ids)
                {
                    customers.Add(GetCustomer(id, conn));
                }

                conn.Close();
            }
            return customers;
        }

        /// <summary>
        /// Only reached with non-empty search text. The text is normalized the same way stored
        /// numbers are, then matched as a substring of the normalizednumber column. DISTINCT keeps
        /// a customer with several matching numbers to one entry per page. Unlike the name search,
        /// hidden customers are removed in memory after paging.
        /// </summary>
        private ICollection<Customer> GetCustomersByPhoneNumber(CustomerSearchOptions options, long pageNumber)
        {
            List<Customer> customers = new List<Customer>();
            List<long> ids = new List<long>();
            long pageLimit = options.ItemsPerPage;
            // Wrapping the normalized text in % signs lets a fragment of a number match anywhere
            // inside a stored normalized number.
            string normalizedSearchText = "%" + CustomerPhoneNumber.NormalizePhoneNumber(options.SearchText, true) + "%";
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (var selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = "SELECT DISTINCT customerid FROM PhoneNumbers WHERE normalizednumber LIKE @phone LIMIT @limit OFFSET @offset";
                    selectCommand.Parameters.Add(new SQLiteParameter("@phone", normalizedSearchText));
                    selectCommand.Parameters.Add(new SQLiteParameter("@limit", pageLimit));
                    selectCommand.Parameters.Add(new SQLiteParameter("@offset", pageLimit * pageNumber));

                    using (var reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long? id = reader["customerid"] as long?;
                            if (id.HasValue)
                            {
                                ids.Add(id.Value);
                            }
                        }
                    }
                }

                foreach (var id in ids)
                {
                    customers.Add(GetCustomer(id, conn));
                }

                conn.Close();
            }
            // Because this filter runs after LIMIT, a page can hold fewer than ItemsPerPage
            // customers. For example, 10 ids per page with 3 hidden customers among them return 7.
            if (!options.ShowHidden)
            {
                // The matches are copied into a new list first, since removing from customers
                // while still enumerating a Where over it would throw.
                foreach (var remove in new List<Customer>(customers.Where(c => c.IsHidden)))
                {
                    customers.Remove(remove);
                }
            }
            return customers;
        }

        /// <summary>
        /// Counts what GetCustomers pages through: customers with a matching normalized phone
        /// number for a phone search, else with the WHERE clause of GetCustomersByNameOrNumber.
        /// </summary>
        public override long GetCount(CustomerSearchOptions options)
        {
            // The branches mirror the routing in GetCustomers. A phone search counts customers
            // through an IN subquery, which counts each customer once, like the DISTINCT in the
            // page query. Empty text in phone mode falls through to the name-or-number branches,
            // as GetCustomers does. When hidden customers are excluded, the count drops them in
            // SQL for both kinds of search.
            long count = 0;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (var selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandType = CommandType.Text;
                    selectCommand.CommandText = "SELECT COUNT(*) FROM Customers ";
                    if (options.SearchBy == CustomerSearchBy.PhoneNumber && !string.IsNullOrEmpty(options.SearchText))
                    {
                        selectCommand.CommandText += "WHERE customerid IN (SELECT customerid FROM PhoneNumbers WHERE normalizednumber LIKE @phone) ";
                        selectCommand.Parameters.Add(new SQLiteParameter("@phone", "%" + CustomerPhoneNumber.NormalizePhoneNumber(options.SearchText, true) + "%"));
                        if (!options.ShowHidden)
                        {
                            // No trailing space is needed here, because only the closing semicolon
                            // is appended after this.
                            selectCommand.CommandText += "AND ishidden = 0";
                        }
                    }
                    else if (!string.IsNullOrEmpty(options.SearchText))
                    {
                        string searchText = "%" + options.SearchText.Trim() + "%";
                        selectCommand.CommandText += "WHERE (name LIKE @partialname OR number LIKE @partialname) ";
                        selectCommand.Parameters.Add(new SQLiteParameter("@partialname", searchText));
                        if (!options.ShowHidden)
                        {
                            selectCommand.CommandText += "AND ishidden = 0";
                        }
                    }
                    else if (!options.ShowHidden)
                    {
                        selectCommand.CommandText += "WHERE ishidden = 0";
                    }
                    selectCommand.CommandText += ";";

                    using (var reader = selectCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // COUNT(*) always returns exactly one integer row, so the cast yields
                            // a value whenever a row is read.
                            count = (reader[0] as long?).Value;
                        }
                    }
                }
                conn.Close();
            }
            return count;
        }

        /// <summary>
        /// Not cached: each access runs a fresh query and builds new CustomerCategory objects.
        /// </summary>
        public override ICollection<CustomerCategory> AllCategories
        {
            get {
                var categories = new List<CustomerCategory>();
                using (var conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (var selectCommand = conn.CreateCommand())
                    {
                        selectCommand.CommandType = CommandType.Text;
                        selectCommand.CommandText = "SELECT categoryid, name, defaultdiscountrate, defaulttaxexempt, lastmodified FROM CustomerCategories;";
                        using (var reader = selectCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The column mapping repeats the private GetCategory, except that
                                // the id comes from the row; a new category column has to be added
                                // in both places.
                                long? id = reader["categoryid"] as long?;
                                var category = new CustomerCategory
                                {
                                    Id = id.Value,
                                    Name = reader["name"].ToString(),
                                    DefaultDiscountRate = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["defaultdiscountrate"]),
                                    DefaultTaxExempt = SQL.FromDatabaseFormat().DatabaseToBool(reader["defaulttaxexempt"]),
                                    LastModified = SQL.FromDatabaseFormat().DatabaseToNullableDateTime(reader["lastmodified"])
                                };
                                categories.Add(category);
                            }
                        }
                    }
                    conn.Close();
                }
                return categories;
            }
        }

        /// <summary>
        /// The batch object is given this instance, so it works against the same database file.
        /// </summary>
        public override ICustomerBatchPersistence BatchMode()
        {
            return new Batch.CustomerBatchPersistence(this);
        }

        /// <summary>
        /// Uses the private lookup, which returns null rather than throwing, so a missing default
        /// category is a plain false instead of an exception.
        /// </summary>
        private bool DefaultCategoryExists()
        {
            bool result;
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                result = GetCategory(1, conn) != null;
                conn.Close();
            }
            return result;
        }

        #region Insert methods

        /// <summary>
        /// Builds a parameterized insert whose parameters are named after these columns. The caller
        /// owns and disposes the returned command, and the Customer DoInsert must bind a Param for
        /// every name listed here.
        /// </summary>
        internal SQLiteCommand InsertCommand(SQLiteConnection openConn)
        {
            return SQL.InsertBuilder("Customers")
                .Column("name")
                .Column("accountbalance")
                .Column("categoryid")
                .Column("ishidden")
                .Column("number")
                .Column("notes")
                .Column("lastmodified")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds one customer's values by column name and executes. The new rowid is then read from
        /// the command's own connection, which is the value AddBase uses as the customer key.
        /// customer.Category is dereferenced, so a customer without a category cannot be inserted.
        /// </summary>
        internal long DoInsert(SQLiteCommand insertCommand, Customer customer)
        {
            SQL.Use(insertCommand)
                .Param("name", customer.Name)
                .Param("accountbalance", SQL.ToDatabaseFormat().DecimalToDatabase(customer.AccountBalance))
                .Param("categoryid", customer.Category.Id)
                .Param("ishidden", SQL.ToDatabaseFormat().BoolToDatabase(customer.IsHidden))
                .Param("number", customer.Number)
                .Param("notes", customer.Notes)
                .Param("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(customer.LastModified))
                .Execute();
                return insertCommand.Connection.LastInsertRowId;
        }

        /// <summary>
        /// Insert command for one email row; the email object itself carries no customer link, so
        /// customerid is bound separately.
        /// </summary>
        internal SQLiteCommand InsertEmailCommand(SQLiteConnection openConn)
        {
            return SQL.InsertBuilder("Emails")
                .Column("email")
                .Column("description")
                .Column("customerid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds the email and the owning customer id, executes, and returns the new rowid taken
        /// from the command's connection.
        /// </summary>
        internal long DoInsert(SQLiteCommand insertCommand, long customerId, CustomerEmailAddress email)
        {
            SQL.Use(insertCommand)
                .Param("email", email.Email)
                .Param("description", email.Description)
                .Param("customerid", customerId)
                .Execute();
                return insertCommand.Connection.LastInsertRowId;
        }

        /// <summary>
        /// Insert command for one address row; note that the state column is filled from the
        /// address's Entity property.
        /// </summary>
        internal SQLiteCommand InsertAddressCommand(SQLiteConnection openConn)
        {
            return SQL.InsertBuilder("Addresses")
                .Column("streetaddress")
                .Column("city")
                .Column("state")
                .Column("country")
                .Column("postalcode")
                .Column("description")
                .Column("customerid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds the address fields, with Entity written to the state column, plus the owning
        /// customer id, then returns the new rowid from the command's connection.
        /// </summary>
        internal long DoInsert(SQLiteCommand insertCommand, long customerId, CustomerAddress address)
        {
            SQL.Use(insertCommand)
                .Param("streetaddress", address.StreetAddress)
                .Param("city", address.City)
                .Param("state", address.Entity)
                .Param("country", address.Country)
                .Param("postalcode", address.PostalCode)
                .Param("description", address.Description)
                .Param("customerid", customerId)
                .Execute();
                return insertCommand.Connection.LastInsertRowId;
        }

        /// <summary>
        /// Insert command for one phone row. The normalizednumber column is stored beside the raw
        /// number because the phone searches and counts match against it.
        /// </summary>
        internal SQLiteCommand InsertPhoneCommand(SQLiteConnection openConn)
        {
            return SQL.InsertBuilder("PhoneNumbers")
                .Column("phonenumber")
                .Column("description")
                .Column("normalizednumber")
                .Column("customerid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Stores both the raw and the normalized form of the number, then returns the new rowid
        /// from the command's connection.
        /// </summary>
        internal long DoInsert(SQLiteCommand insertCommand, long customerId, CustomerPhoneNumber phoneNumber)
        {
            SQL.Use(insertCommand)
                .Param("phonenumber", phoneNumber.PhoneNumber)
                .Param("description", phoneNumber.Description)
                .Param("normalizednumber", phoneNumber.NormalizedPhoneNumber)
                .Param("customerid", customerId)
                .Execute();
                return insertCommand.Connection.LastInsertRowId;
        }

        #endregion

        #region Update methods

        /// <summary>
        /// WhereEquals adds a rowid parameter alongside the Set columns, and DoUpdate binds it from
        /// customer.Id.
        /// </summary>
        internal SQLiteCommand UpdateCommand(SQLiteConnection openConn)
        {
            return SQL.UpdateBuilder("Customers")
                .Set("name")
                .Set("categoryid")
                .Set("accountbalance")
                .Set("ishidden")
                .Set("number")
                .Set("notes")
                .Set("lastmodified")
                .WhereEquals("rowid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Rewrites every Customers column from the object, matching the row by customer.Id;
        /// customer.Category must be non-null here too.
        /// </summary>
        internal void DoUpdate(SQLiteCommand updateCmd, Customer customer)
        {
            SQL.Use(updateCmd)
                .Param("name", customer.Name)
                .Param("categoryid", customer.Category.Id)
                .Param("accountbalance", SQL.ToDatabaseFormat().DecimalToDatabase(customer.AccountBalance))
                .Param("ishidden", SQL.ToDatabaseFormat().BoolToDatabase(customer.IsHidden))
                .Param("number", customer.Number)
                .Param("notes", customer.Notes)
                .Param("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(customer.LastModified))
                .Param("rowid", customer.Id)
                .Execute();
        }

        /// <summary>
        /// customerid is not among the Set columns, so updating an address never moves it to
        /// another customer.
        /// </summary>
        internal SQLiteCommand UpdateAddressCommand(SQLiteConnection openConn)
        {
            return SQL.UpdateBuilder("Addresses")
                .Set("streetaddress")
                .Set("city")
                .Set("state")
                .Set("country")
                .Set("postalcode")
                .Set("description")
                .WhereEquals("rowid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds the address fields, with Entity written to the state column, and matches the row
        /// by address.Id.
        /// </summary>
        internal void DoUpdate(SQLiteCommand updateCommand, CustomerAddress address)
        {
            SQL.Use(updateCommand)
                .Param("streetaddress", address.StreetAddress)
                .Param("city", address.City)
                .Param("state", address.Entity)
                .Param("country", address.Country)
                .Param("postalcode", address.PostalCode)
                .Param("description", address.Description)
                .Param("rowid", address.Id)
                .Execute();
        }

        /// <summary>
        /// Update command for the email and description columns of one Emails row, matched by
        /// rowid.
        /// </summary>
        internal SQLiteCommand UpdateEmailCommand(SQLiteConnection openConn)
        {
            return SQL.UpdateBuilder("Emails")
                .Set("email")
                .Set("description")
                .WhereEquals("rowid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds the email's fields and matches the row by email.Id, so the Id must come from an
        /// earlier insert or read.
        /// </summary>
        internal void DoUpdate(SQLiteCommand updateCommand, CustomerEmailAddress email)
        {
            SQL.Use(updateCommand)
                .Param("email", email.Email)
                .Param("description", email.Description)
                .Param("rowid", email.Id)
                .Execute();
        }

        /// <summary>
        /// normalizednumber is rewritten on every update so that phone searches keep matching the
        /// edited number.
        /// </summary>
        internal SQLiteCommand UpdatePhoneCommand(SQLiteConnection openConn)
        {
            return SQL.UpdateBuilder("PhoneNumbers")
                .Set("phonenumber")
                .Set("description")
                .Set("normalizednumber")
                .WhereEquals("rowid")
                .GenerateCommand(openConn);
        }

        /// <summary>
        /// Binds the raw and normalized number and the description, and matches the row by
        /// phoneNumber.Id.
        /// </summary>
        internal void DoUpdate(SQLiteCommand updateCommand, CustomerPhoneNumber phoneNumber)
        {
            SQL.Use(updateCommand)
                .Param("phonenumber", phoneNumber.PhoneNumber)
                .Param("description", phoneNumber.Description)
                .Param("normalizednumber", phoneNumber.NormalizedPhoneNumber)
                .Param("rowid", phoneNumber.Id)
                .Execute();
        }

        #endregion

        internal static SQLiteCommand GetCustomerCommand(SQLiteConnection openConn)
        {
            SQLiteCommand getCmd = openConn.CreateCommand();
            getCmd.CommandType = CommandType.Text;
            getCmd.CommandText = "SELECT name, accountbalance, categoryid, ishidden, number, notes, lastmodified FROM Customers WHERE rowid = @id;";
            return getCmd;
        }

        /// <summary>
        /// Binds the id, reads at most one row, and returns null when none exists. The customer's
        /// Id comes from the argument rather than the row. The out parameter has to be assigned on
        /// both paths: it is 0 when the row is missing or categoryid is NULL.
        /// </summary>
        internal static Customer GetCustomerUsingCommand(SQLiteCommand cmd, long customerId, out long categoryId)
        {
            Customer c = null;
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@id", customerId));
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    long? categoryIdValue = reader["categoryid"] as long?;
                    c = new Customer
                    {
                        Id = customerId,
                        Name = reader["name"].ToString(),
                        AccountBalance = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["accountbalance"]),
                        IsHidden = SQL.FromDatabaseFormat().DatabaseToBool(reader["ishidden"]),
                        Number = reader["number"].ToString(),
                        Notes = reader["notes"].ToString(),
                        LastModified = SQL.FromDatabaseFormat().DatabaseToNullableDateTime(reader["lastmodified"])
                    };
                    categoryId = categoryIdValue.GetValueOrDefault(0);
                }
                else
                {
                    categoryId = 0;
                }
            }
            return c;
        }

        internal static SQLiteCommand GetAddressesCommand(SQLiteConnection openConn)
        {
            SQLiteCommand cmd = openConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT rowid, streetaddress, city, state, country, postalcode, description FROM Addresses WHERE customerid = @id;";
            return cmd;
        }

        /// <summary>
        /// Reads columns with "as string", so NULL columns become null properties. The email and
        /// phone readers use ToString, which turns a NULL into an empty string. The state column is
        /// read back into Entity, mirroring the insert and update binding.
        /// </summary>
        internal static ICollection<CustomerAddress> GetAddressesUsingCommand(SQLiteCommand cmd, long customerId)
        {
            List<CustomerAddress> addresses = new List<CustomerAddress>();
            cmd.Parameters.Clear();
            // The id is formatted with the invariant culture so the bound text never depends on
            // the current culture.
            cmd.Parameters.Add(new SQLiteParameter("@id", customerId.ToString(CultureInfo.InvariantCulture)));
            using(var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long? id = reader["rowid"] as long?;
                    CustomerAddress address = new CustomerAddress
                    {
                        Id = id.GetValueOrDefault(),
                        StreetAddress = reader["streetaddress"] as string,
                        City = reader["city"] as string,
                        Entity = reader["state"] as string,
                        Country = reader["country"] as string,
                        PostalCode = reader["postalcode"] as string,
                        Description = reader["description"] as string
                    };
                    addresses.Add(address);
                }
            }
            return addresses;
        }

        internal static SQLiteCommand GetEmailsCommand(SQLiteConnection openConn)
        {
            SQLiteCommand cmd = openConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT rowid, email, description FROM Emails WHERE customerid = @id;";
            return cmd;
        }

        /// <summary>
        /// Each row becomes a CustomerEmailAddress whose Id is its rowid, so a later UpdateBase
        /// updates it rather than inserting it again.
        /// </summary>
        internal static ICollection<CustomerEmailAddress> GetEmailsUsingCommand(SQLiteCommand cmd, long customerId)
        {
            List<CustomerEmailAddress> emails = new List<CustomerEmailAddress>();
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@id", customerId.ToString(CultureInfo.InvariantCulture)));
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long? id = reader["rowid"] as long?;
                    CustomerEmailAddress address = new CustomerEmailAddress
                    {
                        Id = id.GetValueOrDefault(),
                        Email = reader["email"].ToString(),
                        Description = reader["description"].ToString()
                    };
                    emails.Add(address);
                }
            }
            return emails;
        }

        /// <summary>
        /// Command factory for a customer's phone rows. The normalizednumber column is not selected
        /// here; only the raw number and description are read back.
        /// </summary>
        internal static SQLiteCommand GetPhoneNumbersCommand(SQLiteConnection openConn)
        {
            SQLiteCommand cmd = openConn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT rowid, phonenumber, description FROM PhoneNumbers WHERE customerid = @id;";
            return cmd;
        }

        /// <summary>
        /// Each row becomes a CustomerPhoneNumber carrying its rowid as Id, its raw number and its
        /// description, with NULL columns read as empty strings.
        /// </summary>
        internal static ICollection<CustomerPhoneNumber> GetPhoneNumbersUsingCommand(SQLiteCommand cmd, long customerId)
        {
            List<CustomerPhoneNumber> numbers = new List<CustomerPhoneNumber>();
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SQLiteParameter("@id", customerId.ToString(CultureInfo.InvariantCulture)));
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long? id = reader["rowid"] as long?;
                    CustomerPhoneNumber address = new CustomerPhoneNumber
                    {
                        Id = id.GetValueOrDefault(),
                        PhoneNumber = reader["phonenumber"].ToString(),
                        Description = reader["description"].ToString()
                    };
                    numbers.Add(address);
                }
            }
            return numbers;
        }

        internal SQLiteCommand GetSummaryCommand(SQLiteConnection openConnection)
        {
            SQLiteCommand cmd = openConnection.CreateCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "SELECT name, number FROM Customers WHERE rowid = @id;";
            return cmd;
        }

        internal static CustomerSummary GetSummaryUsingCommand(SQLiteCommand getCommand, long id)
        {
            CustomerSummary summary = null;
            getCommand.Parameters.Clear();
            getCommand.Parameters.Add(new SQLiteParameter("@id", id));
            using (var reader = getCommand.ExecuteReader())
            {
                if (reader.Read())
                {
                    summary = new CustomerSummary
                    {
                        Id = id,
                        Name = reader["name"].ToString(),
                        Number = reader["number"].ToString()
                    };
                }
            }
            return summary;
        }
    }
}
