/*
 * Schema step 8 adds an integer taxexempt column to Items and fills every existing row with the
 * database form of false, so no older item becomes tax-exempt.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    internal sealed class AddTaxExemptColumnToInventory : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Items").AddColumn("taxexempt", "integer").ExecuteWith(connection);
            SQL.Update("Items").Set("taxexempt", SQL.ToDatabaseFormat().BoolToDatabase(false)).ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 8; }
        }
    }
}
