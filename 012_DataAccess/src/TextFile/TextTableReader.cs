using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Tab-separated text table (comma-separated when FileName is a .csv file), read whole into
    /// memory: leading '#' lines (with "#%key=value" headers), a line of column names, then one
    /// row per line. The column named IDColumnName (or one of idColumnAlternativeName) gives each
    /// row its ID; every other column becomes a value column through CreateColumn, and each row is
    /// built through CreateRow. Subclasses pick the ID column and type or skip columns and rows.
    /// </summary>
    public class TextTableReader : TableReader, ITextTableReader
    {
        /// <summary>
        /// Other names accepted for the ID column when IDColumnName is not in the file.
        /// </summary>
        protected string[] idColumnAlternativeName;


        private readonly List<ITableRow> _rows = new List<ITableRow>();
        private TextTableColumn[] _columns = new TextTableColumn[0];
        private int _valueCount;
        private int _position = -1;

        public TextTableReader()
        {
            Headers = new Dictionary<string, string>();
        }

        #region Properties

        /// <summary>
        /// Null takes the first column of the file as the ID column.
        /// </summary>
        public string IDColumnName { get; protected set; }

        public string FileName { get; set; }

        /// <summary>
        /// The "#%key=value" header lines of the file read last.
        /// </summary>
        public Dictionary<string, string> Headers { get; private set; }

        public ITableColumn[] Columns => _columns;

        public int RowCount => _rows.Count;

        public IReadOnlyList<ITableRow> Rows => _rows;

        public ITableRow Current => _position >= 0 && _position < _rows.Count ? _rows[_position] : null;

        object System.Collections.IEnumerator.Current => Current;

        #endregion

        /// <summary>
        /// Raised for each data row that has no ID or has another number of fields than the column
        /// line. A row without ID is skipped; the other is read, missing fields giving null.
        /// </summary>
        public event Action<RowValidationEventArgs> InvalidRowRead;

        #region Initialize

        /// <summary>
        /// Reads the whole table and closes the stream. Throws when the ID column is not found.
        /// </summary>
        public virtual void Initialize(Stream stream)
        {
            Clear();
            using (var reader = new StreamReader(stream))
            {
                Dictionary<string, string> headers;
                var headerLine = Utils.SkipHeaders(reader, out headers);
                Headers = headers;
                if (string.IsNullOrEmpty(headerLine) || headerLine.StartsWith("#"))
                {
                    return;
                }

                var names = SplitLine(headerLine);
                var idIndex = FindIDColumn(names);

                var columns = new List<TextTableColumn>();
                for (var i = 0; i < names.Length; i++)
                {
                    if (i == idIndex) continue;
                    var column = CreateColumn(names[i], columns.Count, i);
                    if (column != null)
                    {
                        columns.Add(column);
                    }
                }
                SetColumns(columns);

                var dataRowIndex = -1;
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line)) continue;
                    dataRowIndex++;

                    var fields = SplitLine(line);
                    var id = idIndex < fields.Length ? fields[idIndex] : null;
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        OnInvalidRowRead(new RowValidationEventArgs(dataRowIndex, id, RowValidationErrorType.MissingID, RowValidationSeverity.Error));
                        continue;
                    }
                    if (fields.Length != names.Length)
                    {
                        OnInvalidRowRead(new RowValidationEventArgs(dataRowIndex, id, RowValidationErrorType.WrongColumnCount, RowValidationSeverity.Warning));
                    }

                    var values = new object[_valueCount];
                    foreach (var column in _columns)
                    {
                        var text = column.TextColumnIndex < fields.Length ? fields[column.TextColumnIndex] : null;
                        values[column.ColumnIndex] = column.ConvertValue(text);
                    }
                    AddRow(id, values);
                }
            }
        }

        /// <summary>
        /// Copies the columns and rows of another reader, from its current position to its end.
        /// The columns pass through CreateColumn and the rows through CreateRow, and text values
        /// are converted as if they had been read from a file.
        /// </summary>
        public void Initialize(ITableReader reader)
        {
            Clear();
            var sourceColumns = reader.Columns.OrderBy(c => c.ColumnIndex).ToArray();
            var columns = new List<TextTableColumn>();
            var sources = new List<ITableColumn>();
            foreach (var sourceColumn in sourceColumns)
            {
                var column = CreateColumn(sourceColumn.Name, columns.Count, sources.Count);
                if (column != null)
                {
                    columns.Add(column);
                    sources.Add(sourceColumn);
                }
            }
            SetColumns(columns);

            while (reader.MoveNext())
            {
                var sourceRow = reader.Current;
                var values = new object[_valueCount];
                for (var i = 0; i < columns.Count; i++)
                {
                    var value = sourceRow.ColumnValues[sources[i].ColumnIndex];
                    values[columns[i].ColumnIndex] = value is string ? columns[i].ConvertValue(value) : value;
                }
                AddRow(sourceRow.ID, values);
            }
        }

        /// <summary>
        /// Starts an empty table with the given value columns, in that order, to be filled with
        /// CreateRow.
        /// </summary>
        protected void InitializeColumns(IEnumerable<string> columnNames)
        {
            Clear();
            var columns = new List<TextTableColumn>();
            foreach (var name in columnNames)
            {
                var column = CreateColumn(name, columns.Count, -1);
                if (column != null)
                {
                    columns.Add(column);
                }
            }
            SetColumns(columns);
        }

        /// <summary>
        /// Index of the ID column among the names; IDColumnName is matched first, then the
        /// alternative names, ignoring case.
        /// </summary>
        private int FindIDColumn(string[] names)
        {
            if (IDColumnName == null)
            {
                return 0;
            }

            var candidates = new List<string> { IDColumnName };
            if (idColumnAlternativeName != null)
            {
                candidates.AddRange(idColumnAlternativeName);
            }

            foreach (var candidate in candidates)
            {
                var index = Array.FindIndex(names, n => n.Equals(candidate, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    return index;
                }
            }

            throw new InvalidDataException(string.Format("The column \"{0}\" cannot be found{1}.", IDColumnName,
                string.IsNullOrEmpty(FileName) ? string.Empty : " in " + FileName));
        }

        private void SetColumns(List<TextTableColumn> columns)
        {
            _columns = columns.ToArray();
            _valueCount = _columns.Length == 0 ? 0 : _columns.Max(c => c.ColumnIndex) + 1;
        }

        private void Clear()
        {
            _rows.Clear();
            _columns = new TextTableColumn[0];
            _valueCount = 0;
            _position = -1;
        }

        #endregion

        #region Columns and rows

        /// <summary>
        /// Splits a line into its fields, unless overridden: at commas (outside quotes) when
        /// FileName is a .csv file, else at tabs.
        /// </summary>
        protected virtual string[] SplitLine(string line)
        {
            if (FileName != null && FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                return Utils.ParseLine(line, ',').ToArray();
            return line.Split('\t');
        }

        /// <summary>
        /// Makes the column for a name of the column line; a string column unless overridden.
        /// Returning null leaves the column out of the table.
        /// </summary>
        protected virtual TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            return new TextTableColumn(name, typeof(string), columnIndex, textColumnIndex);
        }

        /// <summary>
        /// Makes the row for an ID and its values. Returning null leaves the row out of the table.
        /// </summary>
        protected virtual TextTableRow CreateRow(string id, object[] valueObjs, int rowIndex)
        {
            return new TextTableRow(id, valueObjs, rowIndex);
        }

        /// <summary>
        /// Adds a row at the end of the table; valueObjs holds one value per column, by
        /// ColumnIndex.
        /// </summary>
        public void CreateRow(string id, object[] valueObjs)
        {
            AddRow(id, valueObjs);
        }

        private void AddRow(string id, object[] valueObjs)
        {
            var row = CreateRow(id, valueObjs, _rows.Count);
            if (row != null)
            {
                _rows.Add(row);
            }
        }

        /// <summary>
        /// Deletes the first row with the given ID; nothing happens when there is none.
        /// </summary>
        public void DeleteRow(string id)
        {
            var index = _rows.FindIndex(r => r.ID == id);
            if (index >= 0)
            {
                DeleteRow(index);
            }
        }

        /// <summary>
        /// Deletes the row at the index; the rows after it move up one place.
        /// </summary>
        public void DeleteRow(int index)
        {
            _rows.RemoveAt(index);
            for (var i = index; i < _rows.Count; i++)
            {
                _rows[i].RowIndex = i;
            }
            if (_position >= index)
            {
                _position--;
            }
        }

        protected virtual void OnInvalidRowRead(RowValidationEventArgs args)
        {
            InvalidRowRead?.Invoke(args);
        }

        #endregion

        #region IEnumerator

        public bool MoveNext()
        {
            if (_position < _rows.Count)
            {
                _position++;
            }
            return _position < _rows.Count;
        }

        public void Reset()
        {
            _position = -1;
        }

        public void Dispose()
        {
            Clear();
        }

        #endregion
    }
}
