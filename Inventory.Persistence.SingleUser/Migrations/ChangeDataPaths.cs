/*
 * Schema step 12 changes no table; it rewrites the options file, replacing every occurrence of one
 * folder path under Roaming with another, and does nothing when the file does not exist.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System;
    using System.Data.SQLite;
    using System.IO;

    internal sealed class ChangeDataPaths : Migration
    {
        public override long SchemaVersion
        {
            get
            {
                return 12;
            }
        }

        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            if (!File.Exists(optionsFileName))
            {
                return;
            }

            // Path.Combine joins with the platform separator, so only text using that separator is
            // matched.
            var oldPath = Path.Combine("Roaming", "Talvilin Software");
            var newPath = Path.Combine("Roaming", "Obdenix Talvilin");

            var updatedText = File.ReadAllText(optionsFileName).Replace(oldPath, newPath);
            File.WriteAllText(optionsFileName, updatedText);
        }
    }
}
