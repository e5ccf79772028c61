/*
 * Schema step 9 adds a text lastmodified column to Items, Customers, Transactions and
 * CustomerCategories, one ALTER per table; it sets no value, so existing rows hold null there.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    public sealed class AddLastModifiedColumn : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Items").AddColumn("lastmodified", "text").ExecuteWith(connection);

            SQL.AlterTable("Customers").AddColumn("lastmodified", "text").ExecuteWith(connection);

            SQL.AlterTable("Transactions").AddColumn("lastmodified", "text").ExecuteWith(connection);

            SQL.AlterTable("CustomerCategories").AddColumn("lastmodified", "text").ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 9; }
        }
    }
}
