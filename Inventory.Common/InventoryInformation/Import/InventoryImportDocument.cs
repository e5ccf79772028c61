using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Inventory.Common.InventoryInformation.Import
{
    /// <summary>
    /// A class that describes the structure of a file that might be imported into a list of inventory items.
    /// </summary>
    public sealed class InventoryImportDocument
    {
        /// <summary>
        /// Set only while a header is applied. It holds the original first row, keyed by the field
        /// names it had when it was taken off.
        /// </summary>
        private IDictionary<string, string> _headerRecord;
        private readonly List<InventoryImportField> _fields;
        private readonly List<IDictionary<string, string>> _records;
        /// <summary>
        /// Names handed out by MapToItem. The count gives the next number, so the names stay unique
        /// across calls on one document.
        /// </summary>
        private readonly List<string> _dummyNamesInUse;

        /// <summary>
        /// Creates a new empty document
        /// </summary>
        public InventoryImportDocument()
        {
            _fields = new List<InventoryImportField>();
            _records = new List<IDictionary<string, string>>();
            _dummyNamesInUse = new List<string>();
        }

        /// <summary>
        /// The collection of fields found in the import document.
        /// </summary>
        public ICollection<InventoryImportField> Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// The collection of records found in the import document.
        /// </summary>
        public ICollection<IDictionary<string, string>> Records
        {
            get { return _records; }
        }

        /// <summary>
        /// Indicates whether or not the first record contains headers.
        /// </summary>
        public bool FirstRecordCanBeHeader
        {
            get
            {
                // While a header is applied this stays true, even though _records[0] is then a
                // data row.
                if ( _headerRecord != null ) return true;
                if ( _records.Count == 0 ) return false;
                // Every value in the first row must be non-blank. An empty document gives false.
                foreach ( var header in _records[ 0 ].Values )
                {
                    if ( String.IsNullOrWhiteSpace( header ) ) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Puts the header record back at the beginning of the record collection
        /// and replaces the CSV headers with the default headers.
        /// </summary>
        public void UseDefaultHeader()
        {
            // A no-op when no header is applied, so repeated calls are harmless.
            if ( _headerRecord == null )
            {
                return;
            }

            // Fields go back to Header0 to HeaderN-1. Values move by position: old field i maps to
            // new field i.
            var fields = new List<InventoryImportField>( _fields );
            _fields.Clear();
            for ( var i = 0 ; i < fields.Count ; i++ )
            {
                _fields.Add( new InventoryImportField( "Header" + i ) );
            }

            var records = new List<IDictionary<string, string>>( _records );
            _records.Clear();
            // The header row returns to the front unchanged, still keyed by its original names.
            _records.Add( _headerRecord );

            _headerRecord = null;

            foreach ( var record in records )
            {
                var newRecord = new Dictionary<string, string>( );
                for ( var i = 0 ; i < fields.Count ; i++ )
                {
                    var oldKey = fields[ i ].Name;
                    var newKey = _fields[ i ].Name;
                    // A short record lacks the later keys and stays short.
                    string value;
                    if ( record.TryGetValue( oldKey, out value ) )
                        newRecord.Add( newKey, value );
                }
                _records.Add( newRecord );
            }
        }

        /// <summary>
        /// Uses the first record as a header record and removes it from the normal record collection.
        /// </summary>
        public void UseFirstRecordAsHeader()
        {
            // Throws unless every first-row value is non-blank.
            if ( !FirstRecordCanBeHeader )
            {
                throw new ImportExportException( ImportExportExceptionType.FileInput,
                                                 "First record cannot be used as a header." );
            }
            // The header row leaves the record list before the fields are renamed.
            _headerRecord = _records[ 0 ];
            _records.RemoveAt( 0 );

            var fields = new List<InventoryImportField>( _fields );
            _fields.Clear();
            foreach ( var oldField in fields )
            {
                // _fields is rebuilt in order, so duplicate headers are checked against the names
                // added so far. Headers "Qty" and "Qty" give Qty and Qty0. A column past the end
                // of a short header row keeps its default name.
                string key;
                if ( !_headerRecord.TryGetValue( oldField.Name, out key ) ) key = oldField.Name;
                _fields.Add( new InventoryImportField( this.BindingSafeString( key ) ) );
            }

            var records = new List<IDictionary<string, string>>( _records );
            _records.Clear();
            foreach ( var oldRecord in records )
            {
                var newRecord = new Dictionary<string, string>();
                for ( var i = 0 ; i < fields.Count ; i++ )
                {
                    var oldKey = fields[ i ].Name;
                    var newKey = _fields[ i ].Name;
                    string value;
                    if ( oldRecord.TryGetValue( oldKey, out value ) )
                        newRecord.Add( newKey, value );
                }
                _records.Add( newRecord );
            }
        }

        /// <summary>
        /// Returns a single item generated using the specified record and mapping.
        /// </summary>
        public InventoryItem MapToItem( IDictionary<string,string> record, IDictionary<string , PropertyInfo> mappingToUse )
        {
            // Some field must map to a property named "Name".
            if ( !MappingIncludesName( mappingToUse ) )
            {
                throw new ArgumentException( "mappingToUse must include a mapping for Name", "mappingToUse" );
            }

            // Dont create items for records that only contain empty / whitespace strings
            if ( !RecordsHaveContent( record ) ) return null;

            // Imported items track their quantities, as new items do.
            var item = new InventoryItem { TrackInventoryQuantity = true };
            foreach ( var field in _fields )
            {
                // Missing keys, unmapped fields and null mappings are skipped, leaving the
                // property at its default.
                if ( !record.ContainsKey( field.Name ) ) continue;
                if ( !mappingToUse.ContainsKey( field.Name ) ) continue;
                var value = record[ field.Name ];
                var property = mappingToUse[ field.Name ];
                if ( property == null ) continue;
                // Only string, long, decimal and decimal? properties are set. Numbers are parsed
                // with the current culture, and a value that fails to parse is skipped without
                // error.
                if ( property.PropertyType == typeof( String ) )
                {
                    property.SetValue( item, value, null );
                }
                else if ( property.PropertyType == typeof( Int64 ) )
                {
                    Int64 temp = 0;
                    if ( Int64.TryParse( value, out temp ) )
                    {
                        property.SetValue( item, temp, null );
                    }
                }
                else if ( property.PropertyType == typeof( Decimal ) || property.PropertyType == typeof( Decimal? ) )
                {
                    Decimal temp =0;
                    if ( Decimal.TryParse( value, out temp ) )
                    {
                        property.SetValue( item, temp, null );
                    }
                }
            }

            // Name falls back to Number, then to "Unknown Item #0", "#1", and so on.
            if ( String.IsNullOrWhiteSpace( item.Name ) )
            {
                if ( !(String.IsNullOrWhiteSpace( item.Number )) )
                {
                    item.Name = item.Number;
                }
                else
                {
                    var dummyName = "Unknown Item #" + _dummyNamesInUse.Count.ToString( CultureInfo.InvariantCulture );
                    _dummyNamesInUse.Add( dummyName );
                    item.Name = dummyName;
                }
            }

            // Unmapped columns are appended to the mapped description as key=value lines. For
            // example, "Red" plus an unmapped Colour column holding x gives "Red\nColour=x".
            var sb = new StringBuilder( item.Description );
            foreach ( var key in record.Keys )
            {
                if ( !mappingToUse.Keys.Contains( key ) || mappingToUse[ key ] == null )
                {
                    if ( sb.Length != 0 )
                        sb.Append( "\n" );
                    sb.Append( key ).Append( "=" ).Append( record[ key ] );
                }
            }
            item.Description = sb.ToString();

            return item;
        }

        /// <summary>
        /// Creates a list of inventory items from all of the records.
        /// </summary>
        public ICollection<InventoryItem> MapToItems( IDictionary<string, PropertyInfo> mappingToUse )
        {
            if ( !MappingIncludesName( mappingToUse ) )
            {
                // Checked here as well, so an invalid mapping throws even when there are no
                // records.
                throw new ArgumentException( "mappingToUse must include a mapping for Name", "mappingToUse" );
            }

            var items = new List<InventoryItem>();
            foreach ( var record in _records )
            {
                var item = MapToItem( record, mappingToUse );
                if ( item != null )
                {
                    items.Add( item );
                }
            }
            return items;
        }

        private string BindingSafeString( string input )
        {
            // Dots become underscores and spaces are removed, so "Unit Price" becomes "UnitPrice".
            // On a clash, the first free suffix counting up from 0 is appended.
            string safeString = input.Replace( ".", "_" ).Replace( " ", "" );
            bool nameExists = _fields.Exists( f => f.Name == safeString );
            if ( !nameExists ) return safeString;

            long counter = -1;
            while ( nameExists )
            {
                counter = counter + 1;
                nameExists = _fields.Exists( f => f.Name == safeString + counter.ToString( CultureInfo.InvariantCulture ) );
            }
            return safeString + counter.ToString( CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// An empty mapping gives false. Null mappings are ignored.
        /// </summary>
        private static bool MappingIncludesName( IDictionary<string, PropertyInfo> mappingToUse )
        {
            var include = false;
            foreach ( var mapping in mappingToUse )
            {
                if ( mapping.Value == null ) continue;
                if ( mapping.Value.Name.Equals( "Name" ) )
                {
                    include = true;
                    break;
                }
            }
            return include;
        }

        private static bool RecordsHaveContent( IDictionary<string, string> records )
        {
            // True if any value holds a non-whitespace character. An empty record gives false.
            return !String.IsNullOrWhiteSpace( String.Join( "", records.Values ) );
        }
    }
}
