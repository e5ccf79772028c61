using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using Microsoft.VisualBasic.FileIO;

namespace Inventory.Common.InventoryInformation.Import
{
    /// <summary>
    /// CsvInventoryFormat is used to import and export items from/to a csv file.
    /// </summary>
    [Export( typeof( IInventoryFormat ) ) ]
    [ExportMetadata( "Extensions", "csv" )]
    public sealed class CsvInventoryFormat : IInventoryFormat
    {
        /// <summary>
        /// Opens a CSV file and reads the fields and records from it.
        /// </summary>
        public InventoryImportDocument GetImportDocument( string inputFileName )
        {
            // Ownership of the stream passes to the parser. The variable is cleared once the
            // parser exists, so the finally block disposes the stream only if the parser was never
            // created.
            Stream inputStream = null;
            var importDocument = new InventoryImportDocument();
            long maxColumns = 0;
            try
            {
                // FileMode.Open throws if the file does not exist. Read access shared with other
                // programs opens a read-only file or one that is open elsewhere.
                inputStream = File.Open( inputFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
                using ( var parser = new TextFieldParser( inputStream ) )
                {
                    inputStream = null;
                    parser.TextFieldType = FieldType.Delimited;
                    parser.SetDelimiters( "," );
                    while ( !parser.EndOfData )
                    {
                        // Rows may differ in length. Keys are "Header0", "Header1", and so on by
                        // position, and a short row simply lacks the later keys.
                        var fields = parser.ReadFields();
                        if ( fields.Length > maxColumns )
                        {
                            maxColumns = fields.Length;
                        }
                        var record = new Dictionary<string, string>();
                        for ( var i = 0 ; i < fields.Length ; i++ )
                        {
                            var key = "Header" + i;
                            record.Add( key, fields[ i ] );
                        }
                        importDocument.Records.Add( record );
                    }
                }
            }
            finally
            {
                if ( inputStream != null )
                {
                    inputStream.Dispose();
                    inputStream = null;
                }
            }
            
            // Fields are added after reading, one for each column of the widest row. For example,
            // rows of 3 and 5 fields give Header0 to Header4.
            for ( var i = 0 ; i < maxColumns ; i++ )
            {
                importDocument.Fields.Add( new InventoryImportField( "Header" + i ) );          // Don't Localize
            }

            return importDocument;
        }

        /// <summary>
        /// Export the inventory to the specified path using the properties specified in the itemPropertiesToExport list.
        /// </summary>
        /// <param name="inventory">The inventory from which items will be retrieved.</param>
        /// <param name="outputFileName">The file path to which the CSV will be written.</param>
        /// <param name="itemPropertiesToExport">The list of properties (properly ordered) that each inventory item will have exported.</param>
        /// <exception cref="System.ArgumentException">Thrown when the output file name is invalid.</exception>
        public void DoExport( IInventoryPersistence inventory, string outputFileName, IList<PropertyInfo> itemPropertiesToExport )
        {
            try
            {
                // Creating the file first truncates any old content and reports an invalid path as
                // an ArgumentException naming outputFileName. Other IO errors pass through. The
                // file exists, empty, before any item is read.
                File.Create( outputFileName ).Close();
            }
            catch ( ArgumentException )
            {
                throw new ArgumentException( "The output file name is invalid", "outputFileName" );
            }
            var builder = new StringBuilder();
            var options = new ItemSearchOptions { ItemsPerPage = 100, Include = InventoryIncludeSetting.All };
            foreach ( var page in inventory.GetEnumerableForPages( options ) )
            {
                foreach ( var item in page )
                {
                    // One line per item, with columns in the order of itemPropertiesToExport. No
                    // header row is written.
                    builder.Append( String.Join( ",", Row( item, itemPropertiesToExport ) ) ).AppendLine();
                }
            }

            Stream outputStream = null;
            try
            {
                // Opens the file truncated above, so the written text replaces earlier content.
                outputStream = File.Open( outputFileName, FileMode.Open );
                using ( var writer = new StreamWriter( outputStream ) )
                {
                    // Same ownership hand-off as in GetImportDocument: the writer now disposes the
                    // stream.
                    outputStream = null;
                    writer.Write( builder );
                }
            }
            finally
            {
                if ( outputStream != null )
                {
                    outputStream.Dispose();
                    outputStream = null;
                }
            }
        }

        private static string ConvertToCsv( string input )
        {
            // Quotes are always doubled, but the value is wrapped in quotes only when it contains
            // a comma, quote or newline. For example, a"b becomes "a""b".
            var escapedString = input.Replace( "\"", "\"\"" );

            if ( input.Contains( "," ) ||
                 input.Contains( "\"" ) ||
                 input.Contains( "\n" ) )
            {
                escapedString = "\"" + escapedString + "\"";
            }

            return escapedString;
        }

        [SuppressMessage( "Microsoft.Performance", "CA1809:AvoidExcessiveLocals",
         Justification = "The relatively large number of locals is expected due to the number of properties accessed." )]
        private static ICollection<string> Row( InventoryItem item, IList<PropertyInfo> itemPropertiesToExport )
        {
            // Values are read by reflection from each listed property, in list order, and each is
            // escaped by ConvertToCsv.
            var row = new List<string>();

            foreach ( var property in itemPropertiesToExport )
            {
                // A null value, such as an item with no cost, is an empty field.
                var value = property.GetValue( item, null );
                if ( value == null )
                {
                    row.Add( string.Empty );
                }
                else if ( value is IConvertible )
                {
                    var convertibleValue = (IConvertible)value;
                    row.Add( ConvertToCsv( convertibleValue.ToString( CultureInfo.CurrentCulture ) ) );
                }
                else
                {
                    row.Add( ConvertToCsv( value.ToString() ) );
                }
            }
            return row;
        }
    }
}
