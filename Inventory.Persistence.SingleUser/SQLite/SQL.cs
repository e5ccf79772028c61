/*
 * Builds and runs SQLite statements through chained calls. SQL hands out two kinds of builders,
 * and you make every Column, Set or WhereEquals call before executing. The one-shot statements
 * collect names and values and then build their text in ExecuteWith. They run it through
 * SQL.Execute, which converts each value with ParameterValue. InsertBuilder and UpdateBuilder
 * instead produce a command with empty parameters, which CommandUser fills and runs, possibly many
 * times. ToDatabase and FromDatabase are matching conversions that share one date format, so what
 * one writes the other reads back.
 */
namespace Inventory.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Builds the stores' SQL statements. Every value goes into the statement as a parameter;
    /// only table, column and type names are written into its text.
    /// </summary>
    public static class SQL
    {
        public static ToDatabase ToDatabaseFormat()
        {
            return new ToDatabase();
        }

        public static FromDatabase FromDatabaseFormat()
        {
            return new FromDatabase();
        }

        public static CreateTableStatement CreateTable(string table)
        {
            return new CreateTableStatement(table);
        }

        public static AlterTableStatement AlterTable(string table)
        {
            return new AlterTableStatement(table);
        }

        public static InsertStatement InsertInto(string table)
        {
            return new InsertStatement(table);
        }

        public static UpdateStatement Update(string table)
        {
            return new UpdateStatement(table);
        }

        public static DeleteStatement DeleteFrom(string table)
        {
            return new DeleteStatement(table);
        }

        public static InsertBuilder InsertBuilder(string table)
        {
            return new InsertBuilder(table);
        }

        public static UpdateBuilder UpdateBuilder(string table)
        {
            return new UpdateBuilder(table);
        }

        /// <summary>
        /// The command is not disposed here or by CommandUser; whoever created it keeps ownership.
        /// </summary>
        public static CommandUser Use(SQLiteCommand command)
        {
            return new CommandUser(command);
        }

        /// <summary>
        /// Stores values the way the given SQL reads them: flags as 1 or 0, enums as their number,
        /// decimals as invariant text.
        /// </summary>
        internal static object ParameterValue(object value)
        {
            // Null becomes DBNull.Value, so the parameter is bound as SQL NULL.
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is bool)
            {
                return new ToDatabase().BoolToDatabase((bool)value);
            }
            if (value is decimal)
            {
                return new ToDatabase().DecimalToDatabase((decimal)value);
            }
            // An enum of any underlying type is stored as its number, so it reads back only
            // through a cast from that number. String, long and DateTime values pass through
            // unchanged. A DateTime is not turned into DateFormat text here; only
            // DateTimeToDatabase does that.
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        internal static void Execute(SQLiteConnection connection, string text, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = text;
                foreach (var parameter in parameters)
                {
                    // The "@" prefix matches the placeholders that the statement classes write
                    // into their text. The command is disposed as soon as it has run.
                    command.Parameters.AddWithValue("@" + parameter.Key, ParameterValue(parameter.Value));
                }
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Conversions into the stored form. Dates are written as sortable invariant text, so that
    /// text comparison and ORDER BY follow time order.
    /// </summary>
    public sealed class ToDatabase
    {
        /// <summary>
        /// Seven fraction digits keep every tick, so a value written and parsed back is equal. For
        /// example, 18 June 2012 midnight becomes "2012-06-18 00:00:00.0000000". No offset or kind
        /// is stored, so a parsed value comes back as Unspecified.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        public long BoolToDatabase(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// Invariant culture keeps the point as the separator: 1.50m is written as "1.50" even
        /// where the local culture writes "1,50".
        /// </summary>
        public string DecimalToDatabase(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public string NullableDecimalToDatabase(decimal? value)
        {
            return value.HasValue ? this.DecimalToDatabase(value.Value) : null;
        }

        public string DateTimeToDatabase(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public string NullableDateTimeToDatabase(DateTime? value)
        {
            return value.HasValue ? this.DateTimeToDatabase(value.Value) : null;
        }
    }

    /// <summary>
    /// Conversions from what a reader returns. NULL or empty text reads as null.
    /// </summary>
    public sealed class FromDatabase
    {
        /// <summary>
        /// Any nonzero number, or text such as "1", reads as true. NULL and empty text read as
        /// false.
        /// </summary>
        public bool DatabaseToBool(object value)
        {
            return !IsNull(value) && Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        }

        public decimal DatabaseToDecimal(object value)
        {
            // A missing value reads as 0, so callers can't tell NULL from a stored zero;
            // DatabaseToNullableDecimal keeps the difference.
            return this.DatabaseToNullableDecimal(value) ?? decimal.Zero;
        }

        public decimal? DatabaseToNullableDecimal(object value)
        {
            if (IsNull(value))
            {
                return null;
            }
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        public DateTime DatabaseToDateTime(object value)
        {
            // NULL or empty text reads as DateTime.MinValue.
            return this.DatabaseToNullableDateTime(value) ?? DateTime.MinValue;
        }

        public DateTime? DatabaseToNullableDateTime(object value)
        {
            if (IsNull(value))
            {
                return null;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            // Text must match DateFormat exactly; any other layout makes ParseExact throw
            // FormatException.
            return DateTime.ParseExact(value.ToString(), ToDatabase.DateFormat, CultureInfo.InvariantCulture);
        }

        private static bool IsNull(object value)
        {
            // Empty text counts as NULL, so "" in a decimal or date column reads as null rather
            // than failing to parse.
            return value == null || value is DBNull || (value is string && ((string)value).Length == 0);
        }
    }

    public sealed class CreateTableStatement
    {
        private readonly string _table;
        private readonly List<string> _definitions = new List<string>();

        internal CreateTableStatement(string table)
        {
            _table = table;
        }

        public CreateTableStatement Column(string name, string type, string constraint = null)
        {
            // Definitions are kept in call order. For example, Column("Id", "INTEGER", "PRIMARY
            // KEY") adds "Id INTEGER PRIMARY KEY".
            _definitions.Add(string.IsNullOrEmpty(constraint) ? name + " " + type : name + " " + type + " " + constraint);
            return this;
        }

        /// <summary>
        /// The clause is written as given, in call order. SQLite wants table constraints after all
        /// column definitions, so make this call after the last Column.
        /// </summary>
        public CreateTableStatement ForeignKey(string clause)
        {
            _definitions.Add(clause);
            return this;
        }

        public void ExecuteWith(SQLiteConnection connection)
        {
            SQL.Execute(connection, "CREATE TABLE " + _table + " (" + string.Join(", ", _definitions) + ");", Enumerable.Empty<KeyValuePair<string, object>>());
        }
    }

    public sealed class AlterTableStatement
    {
        private readonly string _table;
        private string _column;

        internal AlterTableStatement(string table)
        {
            _table = table;
        }

        public AlterTableStatement AddColumn(string name, string type, string constraint = null)
        {
            // Only one column is kept, because SQLite adds one column per ALTER TABLE statement; a
            // second AddColumn replaces the first.
            _column = string.IsNullOrEmpty(constraint) ? name + " " + type : name + " " + type + " " + constraint;
            return this;
        }

        public void ExecuteWith(SQLiteConnection connection)
        {
            SQL.Execute(connection, "ALTER TABLE " + _table + " ADD COLUMN " + _column + ";", Enumerable.Empty<KeyValuePair<string, object>>());
        }
    }

    public sealed class InsertStatement
    {
        private readonly string _table;
        private string _conflict;
        private readonly List<KeyValuePair<string, object>> _columns = new List<KeyValuePair<string, object>>();

        internal InsertStatement(string table)
        {
            _table = table;
        }

        /// <summary>
        /// The conflict resolution, e.g. "Ignore" for INSERT OR IGNORE.
        /// </summary>
        public InsertStatement Or(string conflict)
        {
            // Null, the default, gives a plain INSERT.
            _conflict = conflict;
            return this;
        }

        public InsertStatement Column(string name, object value)
        {
            _columns.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public void ExecuteWith(SQLiteConnection connection)
        {
            // For example, Or("Ignore").Column("Name", "x").Column("Qty", 2) gives "INSERT OR
            // IGNORE INTO T (Name, Qty) VALUES (@Name, @Qty);". Each parameter is named after its
            // column.
            var text = "INSERT " + (_conflict == null ? string.Empty : "OR " + _conflict + " ") + "INTO " + _table
                + " (" + string.Join(", ", _columns.Select(c => c.Key)) + ") VALUES ("
                + string.Join(", ", _columns.Select(c => "@" + c.Key)) + ");";
            SQL.Execute(connection, text, _columns);
        }
    }

    public sealed class UpdateStatement
    {
        private readonly string _table;
        private readonly List<KeyValuePair<string, object>> _sets = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// Nullable, so a statement with no WhereEquals call can be told apart; a later WhereEquals
        /// call replaces the earlier one.
        /// </summary>
        private KeyValuePair<string, object>? _where;

        internal UpdateStatement(string table)
        {
            _table = table;
        }

        public UpdateStatement Set(string name, object value)
        {
            _sets.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public UpdateStatement WhereEquals(string name, object value)
        {
            _where = new KeyValuePair<string, object>(name, value);
            return this;
        }

        public void ExecuteWith(SQLiteConnection connection)
        {
            // The set_ and where_ prefixes keep the parameter names apart when the same column is
            // both set and tested. For example, Set("Qty", 3).WhereEquals("Id", 7) gives "UPDATE T
            // SET Qty = @set_Qty WHERE Id = @where_Id;".
            var parameters = _sets.Select(s => new KeyValuePair<string, object>("set_" + s.Key, s.Value)).ToList();
            var text = "UPDATE " + _table + " SET " + string.Join(", ", _sets.Select(s => s.Key + " = @set_" + s.Key));
            // Without a WhereEquals call, no WHERE clause is written and every row of the table is
            // updated.
            if (_where.HasValue)
            {
                text += " WHERE " + _where.Value.Key + " = @where_" + _where.Value.Key;
                parameters.Add(new KeyValuePair<string, object>("where_" + _where.Value.Key, _where.Value.Value));
            }
            SQL.Execute(connection, text + ";", parameters);
        }
    }

    public sealed class DeleteStatement
    {
        private readonly string _table;
        private KeyValuePair<string, object>? _where;

        internal DeleteStatement(string table)
        {
            _table = table;
        }

        public DeleteStatement WhereEquals(string name, object value)
        {
            _where = new KeyValuePair<string, object>(name, value);
            return this;
        }

        public void ExecuteWith(SQLiteConnection connection)
        {
            var text = "DELETE FROM " + _table;
            var parameters = new List<KeyValuePair<string, object>>();
            // Without a WhereEquals call, every row of the table is deleted. The parameter here
            // carries the bare column name.
            if (_where.HasValue)
            {
                text += " WHERE " + _where.Value.Key + " = @" + _where.Value.Key;
                parameters.Add(_where.Value);
            }
            SQL.Execute(connection, text + ";", parameters);
        }
    }

    /// <summary>
    /// An INSERT command with one parameter per column, named after it, for Use(...).Param to fill.
    /// </summary>
    public sealed class InsertBuilder
    {
        private readonly string _table;
        private readonly List<string> _columns = new List<string>();

        internal InsertBuilder(string table)
        {
            _table = table;
        }

        public InsertBuilder Column(string name)
        {
            _columns.Add(name);
            return this;
        }

        /// <summary>
        /// The returned command is not disposed here; the caller owns it and can fill and run it
        /// through SQL.Use as often as needed.
        /// </summary>
        public SQLiteCommand GenerateCommand(SQLiteConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO " + _table + " (" + string.Join(", ", _columns) + ") VALUES ("
                + string.Join(", ", _columns.Select(c => "@" + c)) + ");";
            foreach (var column in _columns)
            {
                // Parameters start with no value; CommandUser.Param fills them by the same "@"
                // name.
                command.Parameters.Add(new SQLiteParameter("@" + column));
            }
            return command;
        }
    }

    /// <summary>
    /// An UPDATE command with one parameter per set column and one for the WHERE column.
    /// </summary>
    public sealed class UpdateBuilder
    {
        private readonly string _table;
        private readonly List<string> _sets = new List<string>();
        private string _where;

        internal UpdateBuilder(string table)
        {
            _table = table;
        }

        public UpdateBuilder Set(string name)
        {
            _sets.Add(name);
            return this;
        }

        public UpdateBuilder WhereEquals(string name)
        {
            _where = name;
            return this;
        }

        public SQLiteCommand GenerateCommand(SQLiteConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = "UPDATE " + _table + " SET " + string.Join(", ", _sets.Select(s => s + " = @" + s))
                + (_where == null ? string.Empty : " WHERE " + _where + " = @" + _where) + ";";
            // The SET parameters come first and then the WHERE one. For example,
            // Set("Qty").WhereEquals("Id") gives @Qty and @Id for "UPDATE T SET Qty = @Qty WHERE
            // Id = @Id;".
            foreach (var name in _where == null ? _sets : _sets.Concat(new[] { _where }))
            {
                command.Parameters.Add(new SQLiteParameter("@" + name));
            }
            return command;
        }
    }

    /// <summary>
    /// Fills the parameters of a prepared command and runs it; the same command can be filled and
    /// run again.
    /// </summary>
    public sealed class CommandUser
    {
        private readonly SQLiteCommand _command;

        internal CommandUser(SQLiteCommand command)
        {
            _command = command;
        }

        /// <summary>
        /// Sets the value of the parameter already there, adding it only when the command lacks it.
        /// </summary>
        public CommandUser Param(string name, object value)
        {
            var parameterName = "@" + name;
            // Names are given without "@", and the prefix is added here. Values go through the
            // same ParameterValue conversion as the one-shot statements, so both kinds of command
            // store values alike.
            if (_command.Parameters.Contains(parameterName))
            {
                _command.Parameters[parameterName].Value = SQL.ParameterValue(value);
            }
            else
            {
                _command.Parameters.AddWithValue(parameterName, SQL.ParameterValue(value));
            }
            return this;
        }

        /// <summary>
        /// Returns the count that ExecuteNonQuery reports, which for INSERT, UPDATE and DELETE is
        /// the number of rows affected.
        /// </summary>
        public int Execute()
        {
            return _command.ExecuteNonQuery();
        }
    }
}
