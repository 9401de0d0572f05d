/*
 * Forward-only reader over one SQLite table, shared by the annotation and SNP summary readers.
 * Initialize must come first. It opens a read-only connection and calls the OnInitialize hook. It
 * then selects every column, or only the requested ones plus the ID column, and keeps the data
 * reader open. It builds one SQLiteTableColumn per non-ID column through the overridable
 * CreateColumn and counts the rows. MoveNext then reads one row at a time into an SQLiteTableRow
 * of converted values until the table ends. Dispose releases the reader and the connection.
 */
using DataAccess.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace DataAccess.SQLite
{
    public abstract class SQLiteTableReader : ITableReader
    {
        /// <summary>
        /// Stays -1 until the ID column is found; if the name appears twice, the first position is
        /// kept.
        /// </summary>
        protected int _id_column_index = -1;

        /// <summary>
        /// Stays open for as long as _reader is in use; both are released only by Dispose.
        /// </summary>
        protected SQLiteConnection _connection;
        protected SQLiteDataReader _reader;
        /// <summary>
        /// Excludes the ID column; the order of this array gives each column's ColumnIndex.
        /// </summary>
        private SQLiteTableColumn[] _columns;

        protected string _databaseFilePath;
        protected string _idColumnName;
        protected string _tableName;

        /// <summary>
        /// Null means every column; names compare ignoring case.
        /// </summary>
        protected string[] _columnsToRead;

        protected SQLiteTableReader()
        {

        }

        /// <summary>
        /// Settings are stored on every call. Once a connection exists, the method returns at once,
        /// so a second call neither re-queries nor rebuilds the columns.
        /// </summary>
        protected void Initialize(string databaseFilePath, string idColumnName, string tableName, string[] columnsToRead)
        {
            _databaseFilePath = databaseFilePath;
            _idColumnName = idColumnName;
            _tableName = tableName;
            _columnsToRead = columnsToRead;

            if (_connection != null) return;

            try
            {
                _connection = SQLiteTableReader.GetConnection(_databaseFilePath);
                _connection.Open();

                // Runs after the connection opens and before any CreateColumn call, so subclasses
                // can load the lookup data their CreateColumn needs.
                OnInitialize();

                var sqlCommand = GetSQLCommand();

                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = sqlCommand;

                    // Not disposed with the command, because MoveNext keeps reading from it.
                    _reader = command.ExecuteReader();

                    var cols = new List<SQLiteTableColumn>();

                    for (int i = 0; i < _reader.FieldCount; i++)
                    {
                        var name = _reader.GetName(i);

                        if (name.Equals(_idColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            if (_id_column_index == -1)
                            {
                                _id_column_index = i;
                            }
                        }
                        else
                        {
                            if (_columnsToRead == null || _columnsToRead.Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase)))
                            {
                                // Passing cols.Count keeps ColumnIndex dense, so a column for
                                // which CreateColumn returns null is dropped without leaving a gap
                                // in row values.
                                var column = CreateColumn(name, name, _reader.GetFieldType(i), cols.Count, i);

                                if (column != null)
                                {
                                    cols.Add(column);
                                }
                            }
                        }
                    }

                    _columns = cols.ToArray();
                }

                // The ID column is required unless a subclass has set IsUseFakeIdColumn before
                // this call.
                if (_id_column_index == -1 && !IsUseFakeIdColumn)
                {
                    throw new Exception(string.Format("The column \"{0}\" is not found in {1}.", _idColumnName, Path.GetFileName(_databaseFilePath)));
                }

                using (var command = _connection.CreateCommand())
                {
                    // COUNT on the ID column counts only rows whose ID is not NULL.
                    command.CommandText = "Select Count(" + _idColumnName + ") from " + _tableName;
                    RowCount = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (SQLiteException)
            {
                // Only SQLiteException is caught here; the connection is closed and the error
                // replaced by a generic message.
                if (_connection != null) _connection.Close();
                throw new Exception("Error occurred while reading annotation file. (File might be corrupted)");
            }
        }

        protected virtual void OnInitialize()
        {

        }

        /// <summary>
        /// With requested names, it first reads the table's real column names and keeps the ID
        /// column plus every requested one. These are selected quoted, and the HashSet drops
        /// repeated names. If neither is present, it falls back to select *. An empty array also
        /// selects every column, but Initialize then builds no columns, since no name matches.
        /// </summary>
        private string GetSQLCommand()
        {
            if (_columnsToRead != null && _columnsToRead.Length > 0)
            {
                using (SQLiteCommand select = _connection.CreateCommand())
                {
                    HashSet<string> columnList = new HashSet<string>();
                    select.CommandText = "select * from " + _tableName;
                    using (SQLiteDataReader reader = select.ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);

                            if (name.Equals(_idColumnName, StringComparison.OrdinalIgnoreCase) || _columnsToRead.Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase)))
                            {
                                columnList.Add(name);
                            }
                        }
                    }
                    if (columnList.Count > 0)
                    {
                        return string.Format("select {0} from {1}", string.Join(", ", columnList.Select(QuoteIdentifier)), _tableName);
                    }
                }
            }

            return "select * from " + _tableName;
        }

        /// <summary>
        /// Float fields get a converter that rounds to three decimals; all other fields are read as
        /// stored.
        /// </summary>
        protected virtual SQLiteTableColumn CreateColumn(string name, string displayName, Type fieldType, int columnIndex, int databaseColumnIndex)
        {
            if (fieldType == typeof(float))
            {
                return new SQLiteTableColumn(name, displayName, fieldType, columnIndex, databaseColumnIndex, new RoundFloatConverter());
            }

            return new SQLiteTableColumn(name, displayName, fieldType, columnIndex, databaseColumnIndex);
        }

        #region Implements of ITableReader

        /// <summary>
        /// Returns the reader's own array, not a copy, so assigning its elements changes the
        /// reader's columns.
        /// </summary>
        public ITableColumn[] Columns
        {
            get
            {
                var columns = _columns;

                return columns;
            }
        }

        public string IDColumnName
        {
            get { return _idColumnName; }
        }

        public int RowCount { get; private set; }

        /// <summary>
        /// Lets a table without the ID column be read, with the row index as each row's ID; it must
        /// be set before Initialize.
        /// </summary>
        protected bool IsUseFakeIdColumn { get; set; }

        #endregion Implements of ITableReader

        #region Implements of IEnumerator<ITableRow>

        private SQLiteTableRow _current;
        private int _rowIndex;

        public ITableRow Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The fields are set to null, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Without an ID column and with IsUseFakeIdColumn set, the ID is the zero-based row index
        /// as text, e.g. "2" for the third row. DBNull becomes null before any converter runs.
        /// _rowIndex advances only when a row is read.
        /// </summary>
        public bool MoveNext()
        {
            if (_reader.Read())
            {
                var id = IsUseFakeIdColumn && _id_column_index == -1 ? _rowIndex.ToString() : _reader.GetString(_id_column_index);
                var values = new object[_columns.Length];

                for (int j = 0; j < _columns.Length; j++)
                {
                    var colType = _columns[j];
                    var obj = _reader.GetValue(colType._dataBaseColumnIndex);
                    if (obj == DBNull.Value) obj = null;
                    if (colType.HasConverter)
                    {
                        obj = colType.Converter.ConvertValue(obj);
                    }
                    values[j] = obj;
                }

                _current = new SQLiteTableRow(id, _rowIndex++, values);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The reader only moves forward; reading the table again needs a new reader.
        /// </summary>
        public void Reset()
        {
            throw new NotSupportedException();
        }

        #endregion Implements of IEnumerator<ITableRow>

        #region helper functions

        /// <summary>
        /// Keeps only names starting with a letter or underscore: "_x" and "Gene" are kept, but
        /// "5prime" is not. The first dropped name sets msg, and later ones leave it unchanged.
        /// </summary>
        protected static string[] GetAllColumns(SQLiteConnection connection, string tableName, out string msg)
        {
            msg = string.Empty;
            using (SQLiteCommand selectSummaryColumns = connection.CreateCommand())
            {
                List<string> columnList = new List<string>();
                selectSummaryColumns.CommandText = "select * from " + tableName;
                using (SQLiteDataReader readerColumns = selectSummaryColumns.ExecuteReader())
                {
                    for (int i = 0; i < readerColumns.FieldCount; i++)
                    {
                        var name = readerColumns.GetName(i);
                        var ch = name[0];
                        if (char.IsLetter(ch) || '_'.Equals(ch))
                        {
                            columnList.Add(name);
                        }
                        else if (string.IsNullOrEmpty(msg))
                        {
                            msg = "An invalid character has been detected in an annotation column header, therefore the column cannot be supported or displayed.\n" +
                                  "A user-defined column header must begin with a letter or underscore.\n\n" +
                                  "Click OK, then rename the invalid column header(s).";
                        }
                    }
                }

                return columnList.ToArray();
            }
        }

        /// <summary>
        /// Maps colname to en. A null or empty table name, a missing table or any read error gives
        /// an empty map, and a repeated colname keeps its last value.
        /// </summary>
        protected static Dictionary<string, string> ReadLocalizationTable(SQLiteConnection connection, string localizationTableName)
        {
            var localizationTable = new Dictionary<string, string>(); // Column Name and localization

            try
            {
                if (!string.IsNullOrEmpty(localizationTableName))
                {
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "select colname, en from " + localizationTableName;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                localizationTable[reader.GetString(0)] = reader.GetString(1);
                            }
                        }
                    }
                }
            }
            catch
            {
                localizationTable.Clear();
            }

            return localizationTable;
        }

        /// <summary>
        /// Returns an unopened connection; callers must call Open.
        /// </summary>
        public static SQLiteConnection GetConnection(string databaseFilePath)
        {
            return new SQLiteConnection("Data Source=" + databaseFilePath + "; Read Only=true;", true);
        }

        /// <summary>
        /// Lists every sqlite_master entry of type table, skipping null or empty names.
        /// </summary>
        public static List<string> GetAllTableNames(SQLiteConnection connection)
        {
            var list = new List<string>();

            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";

                var dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    var name = dataReader[0] as string;
                    if (!string.IsNullOrEmpty(name))
                    {
                        list.Add(name);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Runs COUNT(*) on each table with its name quoted and keeps those with at least one row;
        /// SQLite returns the count as a long.
        /// </summary>
        public static List<string> GetAllTableNamesWithAtLeastOneRow(SQLiteConnection connection)
        {
            var tableNames = GetAllTableNames(connection);

            var list = new List<string>();

            foreach (var tableName in tableNames)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = $"SELECT COUNT(*) FROM {QuoteIdentifier(tableName)}";

                    var rowCount = command.ExecuteScalar();

                    if (rowCount != null && (long)rowCount > 0)
                    {
                        list.Add(tableName);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The query has no type filter, so any schema object with this name, such as an index or a
        /// view, counts. The = comparison is case-sensitive, and the result is true only for
        /// exactly one match.
        /// </summary>
        public static bool HasTable(string tableName, SQLiteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name=@TableName";

                var parameter = command.CreateParameter();

                parameter.DbType = DbType.String;
                parameter.ParameterName = "TableName";
                parameter.Value = tableName;

                command.Parameters.Add(parameter);

                var rowCount = command.ExecuteScalar();

                if (rowCount != null && (long)rowCount == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any inner quotes: my"col becomes "my""col".
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
        #endregion

        /// <summary>
        /// Only boxed float values are rounded; doubles and other types pass through unchanged.
        /// </summary>
        private class RoundFloatConverter : Interfaces.ITableColumnConverter
        {
            public object ConvertValue(object obj)
            {
                if (obj != null && obj is float)
                {
                    return Utils.RoundFloat((float)obj, 3);
                }
                return obj;
            }
        }
    }
}
