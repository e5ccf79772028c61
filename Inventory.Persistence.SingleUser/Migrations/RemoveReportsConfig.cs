/*
 * Schema step 7 changes no table; it loads the options file as XML and removes the first Reports
 * element under the root, saving the file only when that element was found.
 */
namespace Inventory.Persistence.SingleUser.Migrations
{
    using System.Data.SQLite;
    using System.IO;
    using System.Xml.Linq;

    internal sealed class RemoveReportsConfig : Migration
    {
        public override void Up(SQLiteConnection connection, string optionsFileName)
        {
            // With no options file yet there is nothing to migrate.
            if (!File.Exists(optionsFileName))
            {
                return;
            }

            XDocument document = XDocument.Load(optionsFileName);
            // An options file written without reports settings has nothing to strip.
            var reports = document.Root.Element("Reports");
            if (reports == null)
            {
                return;
            }

            reports.Remove();
            document.Save(optionsFileName);
        }

        public override long SchemaVersion
        {
            get { return 7; }
        }
    }
}
