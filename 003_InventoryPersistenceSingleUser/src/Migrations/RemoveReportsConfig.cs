namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using System.IO;
    using System.Xml.Linq;

    internal sealed class RemoveReportsConfig : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            // With no options file there is nothing to strip.
            if (!File.Exists(optionsFileName))
            {
                return;
            }

            XDocument document = XDocument.Load(optionsFileName);
            // Throws if the root has no Reports element.
            document.Root.Element("Reports").Remove();
            document.Save(optionsFileName);
        }

        public override long SchemaVersion
        {
            // Runs after version 6, and changes only the options file, not the database.
            get { return 7; }
        }
    }
}
