/*
 * Schema step 10 adds a notes text column to Customers; COLLATE NOCASE makes comparisons and
 * ordering on it ignore ASCII letter case.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    internal sealed class AddNotesColumnToCustomers : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Customers").AddColumn("notes", "text", "COLLATE NOCASE").ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 10; }
        }
    }
}
