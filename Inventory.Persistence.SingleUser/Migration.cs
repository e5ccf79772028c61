/*
 * Base for schema migrations: Run calls Up only when the database's current schema version is
 * below the migration's own, for example 3 below 4.
 */
using Inventory.Common;

using System.Data.SQLite;

namespace Inventory.Persistence.SingleUser
{
   public abstract class Migration
   {
      public void Run(SQLiteConnection connection, string optionsFileName, long schemaVersion)
      {
         if (schemaVersion >= this.SchemaVersion)
         {
            return;
         }

         this.Up(connection, optionsFileName);
      }

      public abstract void Up(SQLiteConnection connection, string optionsFileName);

      public abstract long SchemaVersion { get; }
   }
}
