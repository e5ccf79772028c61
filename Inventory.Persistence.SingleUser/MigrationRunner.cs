using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Inventory.Persistence.SingleUser.Migrations;

namespace Inventory.Persistence.SingleUser
{
   /// <summary>
   /// Brings the database and the options file up to the newest schema before any store opens
   /// them. The version is kept in the database's user_version, 0 for a new database.
   /// </summary>
   public static class MigrationRunner
   {
      private static IEnumerable<Migration> AllMigrations()
      {
         return new Migration[]
         {
            new TableSetup(),
            new AddNotesColumnToTransactions(),
            new AddPrivateNotesAndPaymentColumnsToTransactions(),
            new AddPaymentMethodsTable(),
            new AddTrackQtyColumnToInventory(),
            new AddNumberColumnToCustomers(),
            new RemoveReportsConfig(),
            new AddTaxExemptColumnToInventory(),
            new AddLastModifiedColumn(),
            new AddNotesColumnToCustomers(),
            new AddCategoryColumToInventory(),
            new ChangeDataPaths(),
         }.OrderBy(m => m.SchemaVersion);
      }

      /// <summary>
      /// Runs every migration above the stored version, in order, and records the newest. A
      /// stored version above the newest known one throws OutdatedSchemaException.
      /// </summary>
      public static void Run(string databaseFileName, string optionsFileName)
      {
         var migrations = AllMigrations().ToList();
         var newest = migrations.Last().SchemaVersion;

         using (var connection = new SQLiteConnection("Data Source=|DataDirectory|" + databaseFileName))
         {
            connection.Open();

            long version;
            using (var command = new SQLiteCommand("PRAGMA user_version;", connection))
            {
               version = (long)command.ExecuteScalar();
            }

            if (version > newest)
            {
               throw new OutdatedSchemaException(string.Format(CultureInfo.InvariantCulture,
                  "The database has schema version {0}; this program knows up to {1}.", version, newest));
            }

            foreach (var migration in migrations)
            {
               migration.Run(connection, optionsFileName, version);
            }

            if (version != newest)
            {
               // PRAGMA takes no parameters; newest is a number of this program's own.
               using (var command = new SQLiteCommand("PRAGMA user_version = " + newest.ToString(CultureInfo.InvariantCulture) + ";", connection))
               {
                  command.ExecuteNonQuery();
               }
            }

            connection.Close();
         }
      }
   }
}
