/*
 * Schema step 3 adds two columns to Transactions, a case-insensitive privatenotes text and a
 * paymentmethod text, each in its own statement because SQLite's ALTER TABLE adds one column at a
 * time.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    public sealed class AddPrivateNotesAndPaymentColumnsToTransactions : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.AlterTable("Transactions").AddColumn("privatenotes", "text", "COLLATE NOCASE").ExecuteWith(connection);
            SQL.AlterTable("Transactions").AddColumn("paymentmethod", "text").ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 3; }
        }
    }
}
