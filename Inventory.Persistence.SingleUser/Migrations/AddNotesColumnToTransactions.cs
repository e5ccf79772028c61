/*
 * Schema step 2 adds a notes text column to Transactions, compared without regard to ASCII letter
 * case because of COLLATE NOCASE.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    public sealed class AddNotesColumnToTransactions : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Transactions").AddColumn("notes", "text", "COLLATE NOCASE").ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 2; }
        }
    }
}
