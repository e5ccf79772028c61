/*
 * Schema step 11 adds an integer category column to Items, then sets it to ItemCategory.Unknown
 * with no row filter, so existing items hold that value instead of null.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using Common;
    using global::Inventory.SQLite;

    internal sealed class AddCategoryColumToInventory : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Items").AddColumn("category", "integer").ExecuteWith(connection);
            SQL.Update("Items").Set("category", ItemCategory.Unknown).ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 11; }
        }
    }
}
