/*
 * Schema step 1 creates the starting tables: Items, CustomerCategories, Customers with their
 * Addresses, Emails and PhoneNumbers, and Transactions.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    public sealed class TableSetup : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            // Items declares no primary key, so rows are identified by SQLite's implicit rowid;
            // unitprice, cost and markup are text columns, while flags and quantities are
            // integers.
            SQL.CreateTable("Items")
                .Column("name", "text", "COLLATE NOCASE")
                .Column("number", "text", "COLLATE NOCASE")
                .Column("description", "text")
                .Column("unitprice", "text")
                .Column("cost", "text")
                .Column("markup", "text")
                .Column("isdiscontinued", "integer")
                .Column("usecostasunitprice", "integer")
                .Column("quantity", "integer")
                .Column("lowstockqty", "integer")
                .ExecuteWith(connection);

            // INTEGER PRIMARY KEY makes categoryid an alias of the rowid, so inserting null into
            // it gets a new id assigned.
            SQL.CreateTable("CustomerCategories")
                .Column("categoryid", "integer", "PRIMARY KEY")
                .Column("name", "text", "COLLATE NOCASE")
                .Column("defaultdiscountrate", "text")
                .Column("defaulttaxexempt", "integer")
                .ExecuteWith(connection);

            // SQLite checks these foreign keys only on connections that turn foreign key
            // enforcement on.
            SQL.CreateTable("Customers")
                .Column("customerid", "integer", "PRIMARY KEY")
                .Column("name", "text", "COLLATE NOCASE")
                .Column("accountbalance", "text")
                .Column("categoryid", "integer")
                .Column("ishidden", "integer")
                .ForeignKey("FOREIGN KEY(categoryid) REFERENCES CustomerCategories(categoryid)")
                .ExecuteWith(connection);

            // Addresses, Emails and PhoneNumbers each carry a customerid, so one customer may have
            // any number of rows in each.
            SQL.CreateTable("Addresses")
                .Column("streetaddress", "text", "COLLATE NOCASE")
                .Column("city", "text", "COLLATE NOCASE")
                .Column("state", "text", "COLLATE NOCASE")
                .Column("country", "text", "COLLATE NOCASE")
                .Column("postalcode", "text", "COLLATE NOCASE")
                .Column("description", "text")
                .Column("customerid", "integer")
                .ForeignKey("FOREIGN KEY(customerid) REFERENCES Customers(customerid)")
                .ExecuteWith(connection);

            SQL.CreateTable("Emails")
                .Column("email", "text", "COLLATE NOCASE")
                .Column("description", "text")
                .Column("customerid", "integer")
                .ForeignKey("FOREIGN KEY(customerid) REFERENCES Customers(customerid)")
                .ExecuteWith(connection);

            SQL.CreateTable("PhoneNumbers")
                .Column("phonenumber", "text", "COLLATE NOCASE")
                .Column("description", "text")
                .Column("normalizednumber", "text", "COLLATE NOCASE")
                .Column("customerid", "integer")
                .ForeignKey("FOREIGN KEY(customerid) REFERENCES Customers(customerid)")
                .ExecuteWith(connection);

            // Transactions refer to a customer by customerid but declare no foreign key, so SQLite
            // does not check that link.
            SQL.CreateTable("Transactions")
                .Column("owed", "text")
                .Column("paid", "text")
                .Column("datecreated", "text")
                .Column("customerid", "integer")
                .Column("ishidden", "integer")
                .Column("number", "text", "COLLATE NOCASE")
                .Column("type", "integer")
                .ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 1; }
        }
    }
}
