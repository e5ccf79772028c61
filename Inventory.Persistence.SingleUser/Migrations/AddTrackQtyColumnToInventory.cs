/*
 * Schema step 5 adds an integer trackqty column to Items and sets it, with no row filter, to the
 * database form of true, so existing items start with it on.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    internal sealed class AddTrackQtyColumnToInventory : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Items").AddColumn("trackqty", "integer").ExecuteWith(connection);
            SQL.Update("Items").Set("trackqty", SQL.ToDatabaseFormat().BoolToDatabase(true)).ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 5; }
        }
    }
}
