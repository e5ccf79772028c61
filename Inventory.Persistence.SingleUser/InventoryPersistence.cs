/*
 * Stores inventory items in the Items table of an SQLite file, opening a fresh connection for each
 * public call and closing it before returning. The overrides handle adding, updating, lookup by
 * id, counts, paged searches and existence checks. Search options with blank text go to the
 * unfiltered overloads; otherwise the trimmed text becomes a LIKE pattern. Row-to-object mapping
 * lives in ParseItems, which every item-returning query uses. The internal command builders and Do
 * methods let a batch object reuse one command across many items, while AddBase, UpdateBase and
 * GetItem use the same pieces for a single item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Inventory.Common;
using Inventory.Common.InventoryInformation;
using Inventory.Persistence.SingleUser.Batch;
using Inventory.SQLite;

namespace Inventory.Persistence.SingleUser
{
   /// <summary>
   /// No connection is held between calls; FileName and ConnectionString are its only state, both
   /// set once in the constructor.
   /// </summary>
   public sealed class InventoryPersistence : InventoryPersistenceBase
   {
      public string FileName { get; private set; }
      public string ConnectionString { get; private set; }

      public InventoryPersistence(string databaseFileName)
      {
         // Empty names are rejected as well as null ones, and both cases throw
         // ArgumentNullException.
         if (string.IsNullOrEmpty(databaseFileName))
         {
            throw new ArgumentNullException("databaseFileName", "Database filename cannot be null or empty.");
         }

         this.FileName = databaseFileName;
         // System.Data.SQLite expands |DataDirectory| to the application's data directory, so a
         // name such as inventory.db resolves against that directory.
         ConnectionString = "Data Source=|DataDirectory|" + this.FileName;
      }

      /// <summary>
      /// Runs DoInsert on a new connection and returns the rowid SQLite assigned. That id is read
      /// from the same connection, so it must be read before the connection closes.
      /// </summary>
      protected override long AddBase(InventoryItem item)
      {
         // callers must ensure valid data otherwise exceptions are possible
         long newInventoryItemId = 0;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = InsertCommand(conn))
            {
               newInventoryItemId = this.DoInsert(cmd, item);
            }

            conn.Close();
         }

         return newInventoryItemId;
      }

      /// <summary>
      /// Uses the same command and parameter steps as batch updates, but on a one-off connection,
      /// matching the row by item.Id.
      /// </summary>
      protected override void UpdateBase(InventoryItem item)
      {
         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = UpdateCommand(conn))
            {
               DoUpdate(cmd, item);
            }

            conn.Close();
         }
      }
      /// <summary>
      /// Throws ItemNotFoundException when no row has the given id, so callers never receive null.
      /// The check runs after the connection is disposed.
      /// </summary>
      public override InventoryItem GetItem(long id)
      {
         InventoryItem retVal = null;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = GetItemCommand(conn))
            {
               retVal = GetItemUsingCommand(cmd, id);
            }

            conn.Close();
         }

         if (retVal == null)
         {
            throw new ItemNotFoundException(id);
         }

         return retVal;
      }
      /// <summary>
      /// Whitespace-only search text counts as no search. Otherwise the text is trimmed, so "  bolt
      /// " counts rows matching %bolt%.
      /// </summary>
      public override long GetCount(ItemSearchOptions options)
      {
         if (string.IsNullOrWhiteSpace(options.SearchText))
         {
            return this.GetCount(options.Include);
         }
         else
         {
            return this.GetCount(options.SearchText.Trim(), options.Include);
         }
      }

      private long GetCount(InventoryIncludeSetting include)
      {
         long count = 0;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               cmd.CommandText = "SELECT COUNT(*) FROM Items ";

               // OnlyRestock counts tracked, non-discontinued items whose quantity is below the
               // low-stock level or is zero. For example, quantity 0 with lowstockqty 0 fails 0 <
               // 0 but still qualifies through quantity = 0.
               if (include == InventoryIncludeSetting.OnlyRestock)
               {
                  cmd.CommandText += "WHERE (quantity < lowstockqty OR quantity = 0) AND isdiscontinued = 0 AND trackqty = 1;";
               }
               else if (include == InventoryIncludeSetting.All)
               {
                  // All appends only the terminator, so every row is counted.
                  cmd.CommandText += ";";
               }
               else
               {
                  // Any setting other than OnlyRestock or All leaves out discontinued items.
                  cmd.CommandText += "WHERE isdiscontinued = 0;";
               }

               using (var reader = cmd.ExecuteReader())
               {
                  // COUNT(*) always yields exactly one row, which SQLite returns as a 64-bit
                  // integer, so the long? cast has a value.
                  if (reader.Read())
                  {
                     count = (reader[0] as long?).Value;
                  }
               }
            }

            conn.Close();
         }

         return count;
      }
      /// <summary>
      /// Applies the same include filters as the other overload, but joined with AND to a substring
      /// match on name, number or description.
      /// </summary>
      private long GetCount(string partialName, InventoryIncludeSetting include)
      {
         // note: This may or may not be the SQL way to do something like this
         string partialNameToFind = "%" + partialName + "%";
         long count = 0;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               // One parameter serves all three LIKE tests. SQLite's LIKE ignores case for ASCII
               // letters by default, so bolt matches Bolt, and any % or _ in the user's text acts
               // as a wildcard.
               cmd.CommandText = "SELECT COUNT(*) FROM Items WHERE (name LIKE @partialname OR number LIKE @partialname OR description LIKE @partialname) ";

               if (include == InventoryIncludeSetting.OnlyRestock)
               {
                  cmd.CommandText += "AND (quantity < lowstockqty OR quantity = 0) AND isdiscontinued = 0 AND trackqty = 1;";
               }
               else if (include == InventoryIncludeSetting.All)
               {
                  cmd.CommandText += ";";
               }
               else
               {
                  cmd.CommandText += "AND isdiscontinued = 0;";
               }

               cmd.Parameters.Add(new SQLiteParameter("@partialname", partialNameToFind));

               using (var reader = cmd.ExecuteReader())
               {
                  if (reader.Read())
                  {
                     count = (reader[0] as long?).Value;
                  }
               }
            }

            conn.Close();
         }

         return count;
      }

      /// <summary>
      /// pageNumber is zero-based, and the offset is itemsPerPage × pageNumber. With 25 per page,
      /// page 0 returns rows 1–25 and page 2 returns rows 51–75 of the sorted result.
      /// </summary>
      public override ICollection<InventoryItem> GetItems(ItemSearchOptions options, long pageNumber)
      {
         if (string.IsNullOrWhiteSpace(options.SearchText))
         {
            return this.GetItems(options.Include, pageNumber, options.ItemsPerPage, options.SortBy);
         }
         else
         {
            return this.GetItems(options.Include, pageNumber, options.ItemsPerPage, options.SortBy, options.SearchText.Trim());
         }
      }
      /// <summary>
      /// The page is cut from the filtered, sorted result, so ORDER BY must come before LIMIT and
      /// OFFSET in the SQL text.
      /// </summary>
      private ICollection<InventoryItem> GetItems(InventoryIncludeSetting include, long pageNumber, long itemsPerPage, InventorySortBy sortByProperty, string partialName)
      {
         // note: This may or may not be the SQL way to do something like this
         string partialNameToFind = "%" + partialName + "%";
         var databaseItemList = new List<InventoryItem>();

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               cmd.CommandText = "SELECT rowid, name, number, description, unitprice, cost, markup, isdiscontinued, usecostasunitprice, quantity, lowstockqty, trackqty, taxexempt, lastmodified, category FROM Items " +
                                 "WHERE (name LIKE @partialname OR number LIKE @partialname OR description LIKE @partialname) ";

               // Here any setting other than OnlyRestock or Normal adds no filter, so
               // discontinued items are included.
               if (include == InventoryIncludeSetting.OnlyRestock)
               {
                  cmd.CommandText += "AND (quantity < lowstockqty OR quantity = 0) AND isdiscontinued = 0 AND trackqty = 1 ";
               }
               else if (include == InventoryIncludeSetting.Normal)
               {
                  cmd.CommandText += " AND isdiscontinued = 0 ";
               }

               // OrderByClause throws NotSupportedException for an unsupported sort before any
               // command runs.
               cmd.CommandText += OrderByClause(sortByProperty) +
                                  " LIMIT @limit OFFSET @offset  ;";

               cmd.Parameters.Add(new SQLiteParameter("@partialname", partialNameToFind));
               cmd.Parameters.Add(new SQLiteParameter("@limit", itemsPerPage));
               cmd.Parameters.Add(new SQLiteParameter("@offset", itemsPerPage * pageNumber));

               using (var reader = cmd.ExecuteReader())
               {
                  databaseItemList = ParseItems(reader);
               }
            }

            conn.Close();
         }

         return databaseItemList;
      }
      /// <summary>
      /// Without search text there is no WHERE yet, so the OnlyRestock and Normal filters each
      /// start their own WHERE here.
      /// </summary>
      private ICollection<InventoryItem> GetItems(InventoryIncludeSetting include, long pageNumber, long itemsPerPage, InventorySortBy sortByProperty)
      {
         var itemList = new List<InventoryItem>();

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               cmd.CommandText = "SELECT rowid, name, number, description, unitprice, cost, markup, isdiscontinued, usecostasunitprice, quantity, lowstockqty, trackqty, taxexempt, lastmodified, category FROM Items ";

               if (include == InventoryIncludeSetting.OnlyRestock)
               {
                  cmd.CommandText += "WHERE (quantity < lowstockqty OR quantity = 0) AND isdiscontinued = 0 AND trackqty = 1 ";
               }
               else if (include == InventoryIncludeSetting.Normal)
               {
                  cmd.CommandText += " WHERE isdiscontinued = 0 ";
               }

               cmd.CommandText += OrderByClause(sortByProperty) +
                                  " LIMIT @limit OFFSET @offset;";

               cmd.Parameters.Add(new SQLiteParameter("@limit", itemsPerPage));
               cmd.Parameters.Add(new SQLiteParameter("@offset", itemsPerPage * pageNumber));

               using (var reader = cmd.ExecuteReader())
               {
                  itemList = ParseItems(reader);
               }
            }

            conn.Close();
         }

         return itemList;
      }
      /// <summary>
      /// Matches the whole name exactly. Unlike ItemExistsWithNumber, there is no early return, so
      /// an empty name is queried like any other.
      /// </summary>
      public override bool ItemExistsWithName(string name)
      {
         bool exists = false;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               cmd.CommandText = "SELECT COUNT(*) FROM Items Where name = @name";

               cmd.Parameters.Add(new SQLiteParameter("@name", name));

               using (var dataReader = cmd.ExecuteReader())
               {
                  if (dataReader.Read())
                  {
                     // A result that is not a long falls back to 0, which gives false.
                     exists = (dataReader[0] as long? ?? default(long)) > 0;
                  }
               }
            }

            conn.Close();
         }

         return exists;
      }
      public override bool ItemExistsWithNumber(string number)
      {
         // A null or empty number reports false without touching the database, so a blank number
         // is never reported as taken.
         if (string.IsNullOrEmpty(number))
         {
            return false;
         }

         bool exists = false;

         using (var conn = new SQLiteConnection(ConnectionString))
         {
            conn.Open();

            using (var cmd = conn.CreateCommand())
            {
               cmd.CommandType = CommandType.Text;
               cmd.CommandText = "SELECT COUNT(*) FROM Items Where number = @number";

               cmd.Parameters.Add(new SQLiteParameter("@number", number));

               using (var dataReader = cmd.ExecuteReader())
               {
                  if (dataReader.Read())
                  {
                     exists = (dataReader[0] as long? ?? default(long)) > 0;
                  }
               }
            }

            conn.Close();
         }

         return exists;
      }

      /// <summary>
      /// Passes this instance to the batch object, which can then reach the internal builders and
      /// Do methods below.
      /// </summary>
      public override IInventoryBatchPersistence BatchMode()
      {
         return new InventoryBatchPersistence(this);
      }

      /// <summary>
      /// Built from the enum rather than the database, so it lists every ItemCategory value whether
      /// or not any item uses it.
      /// </summary>
      public override ICollection<ItemCategory> AllItemCategories
      {
         get { return (ItemCategory[])Enum.GetValues(typeof(ItemCategory)); }
      }

      #region Private

      /// <summary>
      /// Consumes every remaining row of the reader. rowid, quantity and lowstockqty are read
      /// through .Value, so a NULL in any of them throws InvalidOperationException.
      /// </summary>
      private static List<InventoryItem> ParseItems(SQLiteDataReader reader)
      {
         var itemList = new List<InventoryItem>();

         while (reader.Read())
         {
            long? id = reader["rowid"] as long?;

            long? quantity = reader["quantity"] as long?;
            long? lowStockQty = reader["lowstockqty"] as long?;

            // Category is stored as text and parsed back with Enum.Parse, which accepts a member
            // name or its numeric string. Any other text throws ArgumentException.
            var item = new InventoryItem
                   {
                      Id = id.Value,
                      Name = reader["name"].ToString(),
                      Number = reader["number"].ToString(),
                      Description = reader["description"].ToString(),
                      UnitPrice = SQL.FromDatabaseFormat().DatabaseToDecimal(reader["unitprice"]),
                      Cost = SQL.FromDatabaseFormat().DatabaseToNullableDecimal(reader["cost"]),
                      MarkupPercentage = SQL.FromDatabaseFormat().DatabaseToNullableDecimal(reader["markup"]),
                      IsDiscontinued = SQL.FromDatabaseFormat().DatabaseToBool(reader["isdiscontinued"]),
                      UseCostPlusMarkupAsUnitPrice = SQL.FromDatabaseFormat().DatabaseToBool(reader["usecostasunitprice"]),
                      InventoryQuantity = quantity.Value,
                      LowStockQuantity = lowStockQty.Value,
                      TrackInventoryQuantity = SQL.FromDatabaseFormat().DatabaseToBool(reader["trackqty"]),
                      TaxExemptByDefault = SQL.FromDatabaseFormat().DatabaseToBool(reader["taxexempt"]),
                      LastModified = SQL.FromDatabaseFormat().DatabaseToNullableDateTime(reader["lastmodified"]),
                      Category = (ItemCategory)Enum.Parse(typeof(ItemCategory), reader["category"].ToString())
                   };

            itemList.Add(item);
         }

         return itemList;
      }

      /// <summary>
      /// The switch picks a fixed column name and sorting is always ascending. For example, Number
      /// gives "ORDER BY number ASC".
      /// </summary>
      private static string OrderByClause(InventorySortBy sortByProperty)
      {
         string orderByClause = "ORDER BY ";

         switch (sortByProperty)
         {
            case InventorySortBy.Name:
               orderByClause += "name";
               break;
            case InventorySortBy.Number:
               orderByClause += "number";
               break;
            case InventorySortBy.InventoryQuantity:
               orderByClause += "quantity";
               break;
            default:
               // Any sort value other than these three is rejected.
               throw new NotSupportedException();
         }

         return orderByClause + " ASC";
      }

      #endregion

      #region For Batch.cs Use Only

      /// <summary>
      /// Builds an insert over fourteen columns for an already open connection. rowid is left out
      /// so SQLite assigns it, and DoInsert must supply values under the same column names.
      /// </summary>
      internal SQLiteCommand InsertCommand(SQLiteConnection openConn)
      {
         // caller must Execute in order to get return value
         return SQL.InsertBuilder("Items")
               .Column("name")
               .Column("number")
               .Column("description")
               .Column("unitprice")
               .Column("cost")
               .Column("markup")
               .Column("isdiscontinued")
               .Column("usecostasunitprice")
               .Column("quantity")
               .Column("lowstockqty")
               .Column("trackqty")
               .Column("taxexempt")
               .Column("lastmodified")
               .Column("category")
               .GenerateCommand(openConn);
      }

      /// <summary>
      /// Returns the connection's last inserted rowid, so the id belongs to this insert only if
      /// nothing else inserts on that connection between Execute and this read.
      /// </summary>
      internal long DoInsert(SQLiteCommand insertCommand, InventoryItem item)
      {
         SQL.Use(insertCommand)
            .Param("name", item.Name)
            .Param("number", item.Number)
            .Param("description", item.Description)
            .Param("unitprice", SQL.ToDatabaseFormat().DecimalToDatabase(item.UnitPrice))
            .Param("cost", SQL.ToDatabaseFormat().NullableDecimalToDatabase(item.Cost))
            .Param("markup", SQL.ToDatabaseFormat().NullableDecimalToDatabase(item.MarkupPercentage))
            .Param("isdiscontinued", SQL.ToDatabaseFormat().BoolToDatabase(item.IsDiscontinued))
            .Param("usecostasunitprice", SQL.ToDatabaseFormat().BoolToDatabase(item.UseCostPlusMarkupAsUnitPrice))
            .Param("quantity", item.InventoryQuantity)
            .Param("lowstockqty", item.LowStockQuantity)
            .Param("trackqty", SQL.ToDatabaseFormat().BoolToDatabase(item.TrackInventoryQuantity))
            .Param("taxexempt", SQL.ToDatabaseFormat().BoolToDatabase(item.TaxExemptByDefault))
            .Param("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(item.LastModified))
            .Param("category", item.Category)
            .Execute();

         return insertCommand.Connection.LastInsertRowId;
      }

      /// <summary>
      /// Uses the same column list as InsertCommand plus a rowid condition. DoUpdate must give a
      /// value for each of these names, rowid included.
      /// </summary>
      internal SQLiteCommand UpdateCommand(SQLiteConnection openConn)
      {
         return SQL.UpdateBuilder("Items")
               .Set("name")
               .Set("number")
               .Set("description")
               .Set("unitprice")
               .Set("cost")
               .Set("markup")
               .Set("isdiscontinued")
               .Set("usecostasunitprice")
               .Set("quantity")
               .Set("lowstockqty")
               .Set("trackqty")
               .Set("taxexempt")
               .Set("lastmodified")
               .Set("category")
               .WhereEquals("rowid")
               .GenerateCommand(openConn);
      }

      internal void DoUpdate(SQLiteCommand updateCommand, InventoryItem item)
      {
         // callers must ensure valid data otherwise exceptions are possible
         SQL.Use(updateCommand)
            .Param("name", item.Name)
            .Param("number", item.Number)
            .Param("description", item.Description)
            .Param("unitprice", SQL.ToDatabaseFormat().DecimalToDatabase(item.UnitPrice))
            .Param("cost", SQL.ToDatabaseFormat().NullableDecimalToDatabase(item.Cost))
            .Param("markup", SQL.ToDatabaseFormat().NullableDecimalToDatabase(item.MarkupPercentage))
            .Param("isdiscontinued", SQL.ToDatabaseFormat().BoolToDatabase(item.IsDiscontinued))
            .Param("usecostasunitprice", SQL.ToDatabaseFormat().BoolToDatabase(item.UseCostPlusMarkupAsUnitPrice))
            .Param("quantity", item.InventoryQuantity)
            .Param("lowstockqty", item.LowStockQuantity)
            .Param("trackqty", item.TrackInventoryQuantity)
            .Param("taxexempt", item.TaxExemptByDefault)
            .Param("lastmodified", SQL.ToDatabaseFormat().NullableDateTimeToDatabase(item.LastModified))
            .Param("category", item.Category)
            .Param("rowid", item.Id)
            .Execute();
      }

      internal SQLiteCommand GetItemCommand(SQLiteConnection openConnection)
      {
         SQLiteCommand retVal = openConnection.CreateCommand();

         retVal.CommandType = CommandType.Text;
         retVal.CommandText = "SELECT rowid, name, number, description, unitprice, cost, markup, isdiscontinued, usecostasunitprice, quantity, lowstockqty, trackqty, taxexempt, lastmodified, category " +
                              "FROM Items WHERE rowid = @id;";

         return retVal;
      }

      internal InventoryItem GetItemUsingCommand(SQLiteCommand cmd, long itemId)
      {
         InventoryItem retVal;

         // Clearing first lets a reused command avoid carrying an earlier @id parameter alongside
         // the new one.
         cmd.Parameters.Clear();

         cmd.Parameters.Add(new SQLiteParameter("@id", itemId));

         using (SQLiteDataReader reader = cmd.ExecuteReader())
         {
            // rowid is unique, so at most one item is parsed. FirstOrDefault gives null when none
            // match, and GetItem turns that null into an exception.
            retVal = ParseItems(reader).FirstOrDefault();
         }

         return retVal;
      }

      #endregion
   }
}
