/*
 * Schema step 6 adds a case-insensitive number text column to Customers; existing customers are
 * left with null in it.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    internal sealed class AddNumberColumnToCustomers : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Customers").AddColumn("number", "text", "COLLATE NOCASE").ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 6; }
        }
    }
}
