/*
 * Schema step 4 creates the PaymentMethods table with a single name column; UNIQUE NOT NULL
 * rejects a missing name and any name identical to one already stored.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using global::Inventory.SQLite;

    public sealed class AddPaymentMethodsTable : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            SQL.CreateTable("PaymentMethods")
                .Column("name", "text", "UNIQUE NOT NULL")
                .ExecuteWith(connection);
        }

        public override long SchemaVersion
        {
            get { return 4; }
        }
    }
}
