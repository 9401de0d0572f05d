/*
 * Reads a fixed-layout binary table from two streams: a header stream that describes the columns,
 * row ids and per-column string lookup tables, and a data stream that holds the row values.
 * Initialize wraps both streams, parses the header through ReadHeader and then closes the header
 * stream, so only the data stream stays open. ReadHeader builds one value reader per column, and
 * GetRow uses those readers in column order to fill a single shared row object. MoveNext reads
 * rows one after another from the current data position, GetRow(int) seeks to a row using the
 * computed row size, and Reset rewinds to the first row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataAccess.Interfaces;

namespace DataAccess.Binary
{
    public class BinaryTableReader : IBinaryTableReader

    {
        /// <summary>
        /// Row ids in row order, filled by ReadHeader; it stays null when row ids are skipped, and
        /// then every row read gets a null ID.
        /// </summary>
        private string[] _rowIds;
        /// <summary>
        /// Header offset where the string lookup tables start; ReadHeader seeks there when it skips
        /// the row ids.
        /// </summary>
        private int _stringToIndexMapPosition;
        /// <summary>
        /// Index of the next row to read; MoveNext compares it with RowCount, and GetRow uses it
        /// for the row id and RowIndex before it is advanced.
        /// </summary>
        private int _rowIndex;
        /// <summary>
        /// Byte width of one data row from ComputeRowSize; GetRow(int) multiplies it by the row
        /// index to find where that row starts.
        /// </summary>
        private int _rowSize;

        private Stream _inputTableStream, _inputHeaderStream;
        private BinaryReader _inputTableReader, _inputHeaderReader;

        /// <summary>
        /// For each string column name, maps the stored integer index to its string; ReadHeader
        /// inverts the header's string/index pairs into this direction.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> _stringToIndexMap;
        private List<BinaryTableColumn> _columns;
        private List<IBinaryValueReader> _valueReaders;
        /// <summary>
        /// One row instance reused for every read; its ID, RowIndex and ColumnValues are replaced
        /// in place, so a caller that keeps Current sees it change after the next read.
        /// </summary>
        private BinaryTableRow _currentRow;

        public int StringToIndexMapPosition
        {
            get { return _stringToIndexMapPosition; }
        }

        public int RowSize
        {
            get { return _rowSize; }
        }

        public Dictionary<string, Dictionary<int, string>> StringToIndexMap
        {
            get { return _stringToIndexMap; }
        }

        public List<BinaryTableColumn> TableColumns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Non-generic enumerator access returns the same shared row as the typed Current.
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get { return _currentRow; }
        }

        /// <summary>
        /// Sums the byte widths of the columns in one data row, using the sizes below. Example:
        /// columns of string, int and double give 4 + 5 + 8 = 17 bytes, so row 3 starts at byte 51.
        /// A column of any other type would add nothing, though BinaryTableColumn only admits these
        /// five types.
        /// </summary>
        private void ComputeRowSize()
        {
            _rowSize = 0; //in bytes
            foreach (BinaryTableColumn column in _columns)
            {
                if (column.Type == typeof(string))
                {
                    _rowSize += 4; //index
                }
                else if (column.Type == typeof(int))
                {
                    _rowSize += 5; //type byte + 4 bytes
                }
                else if (column.Type == typeof(long))
                {
                    _rowSize += 9; //type byte + 8 bytes
                }
                else if (column.Type == typeof(float))
                {
                    _rowSize += 4;
                }
                else if (column.Type == typeof(double))
                {
                    _rowSize += 8;
                }
            }
        }

        /// <summary>
        /// Picks the reader that decodes one value of the column's type from the data stream.
        /// String readers get the lookup tables and the column name so they can turn a stored index
        /// into text. Any other type throws NotSupportedException.
        /// </summary>
        private IBinaryValueReader GetValueReader(BinaryTableColumn col)
        {
            Type t = col.Type;

            if (t == typeof(string))
            {
                return new StringBinaryValueReader(_stringToIndexMap, col.Name);
            }

            if (t == typeof(int))
            {
                return new IntBinaryValueReader();
            }

            if (t == typeof(long))
            {
                return new LongBinaryValueReader();
            }

            if (t == typeof(float))
            {
                return new FloatBinaryValueReader();
            }

            if (t == typeof(double))
            {
                return new DoubleBinaryValueReader();
            }

            throw new NotSupportedException(string.Format("The type {0} is not supported.", t));
        }


        /// <summary>
        /// Parses the header in order: lookup-table offset, column count and row count as Int32,
        /// then the ID column name as a string, then for each column its index, type name, display
        /// name and name. It reads through the header reader that Initialize creates, so it has to
        /// run before CloseHeader nulls that reader. Value readers are built last because string
        /// readers need the finished lookup tables.
        /// </summary>
        public void ReadHeader(bool skipRowIds = false)
        {
            _rowIndex = 0;
            _stringToIndexMapPosition = _inputHeaderReader.ReadInt32();
            int colCount = _inputHeaderReader.ReadInt32();
            RowCount = _inputHeaderReader.ReadInt32();
            IDColumnName = _inputHeaderReader.ReadString();

            _columns = new List<BinaryTableColumn>();
            for (int i = 0; i < colCount; i++)
            {
                // Arguments are evaluated left to right, so the reads follow the header order of
                // index, type name, display name and name, which matches the constructor's
                // parameter order.
                BinaryTableColumn col = new BinaryTableColumn(_inputHeaderReader.ReadInt32(),
                    _inputHeaderReader.ReadString(), _inputHeaderReader.ReadString(), _inputHeaderReader.ReadString());

                _columns.Add(col);
            }
            ComputeRowSize();

            if (skipRowIds)
            {
                // Setting Position on the base stream moves straight past the row id block to the
                // lookup tables; _rowIds keeps whatever it held before.
                _inputHeaderReader.BaseStream.Position = _stringToIndexMapPosition; //read string to index map
                //skip the row ids because, they have been already read (at ReadAllPositionsInMemory start.)
            }
            else
            {
                _rowIds = new string[RowCount];
                for (int i = 0; i < RowCount; i++)
                {
                    _rowIds[i] = _inputHeaderReader.ReadString();            
                }
            }

            // Each table is a column name, a pair count, then that many string/Int32 pairs. A
            // repeated index keeps the last string read, and a repeated column name replaces the
            // earlier table.
            _stringToIndexMap = new Dictionary<string, Dictionary<int, string>>();
            int strMapCount = _inputHeaderReader.ReadInt32();
            for (int i = 0; i < strMapCount; i++)
            {
                string colName = _inputHeaderReader.ReadString();
                int kvCount = _inputHeaderReader.ReadInt32();
                Dictionary<int, string> strMap = new Dictionary<int, string>();
                for (int j = 0; j < kvCount; j++)
                {
                    string key = _inputHeaderReader.ReadString();
                    int value = _inputHeaderReader.ReadInt32();
                    strMap[value] = key;
                }

                _stringToIndexMap[colName] = strMap;
            }

            // One reader per column in the same order as _columns, so GetRow can pair readers and
            // columns by position.
            _valueReaders = new List<IBinaryValueReader>(_columns.Count);
            foreach (var column in _columns)
            {
                _valueReaders.Add(GetValueReader(column));
            }
        }

        /// <summary>
        /// The null checks and the nulling make a second call do nothing, as happens when Dispose
        /// runs after Initialize has already closed the header.
        /// </summary>
        private void CloseHeader()
        {
            if (_inputHeaderReader != null) _inputHeaderReader.Close();
            _inputHeaderReader = null;

            if (_inputHeaderStream != null) _inputHeaderStream.Close();
            _inputHeaderStream = null;
        }

        private void CloseData()
        {
            if (_inputTableReader != null) _inputTableReader.Close();
            _inputTableReader = null;

            if (_inputTableStream != null) _inputTableStream.Close();
            _inputTableStream = null;
        }

        public BinaryTableReader()
        {
        }

        /// <summary>
        /// Builds a new array from the column list on each call.
        /// </summary>
        public ITableColumn[] Columns
        {
            get
            {
                return _columns.ToArray();
            }
        }

        public int RowCount { get; private set; }

        /// <summary>
        /// The header is read from the header stream's current position and then closed, so that
        /// stream must not be used afterwards. The data stream stays open until Dispose.
        /// </summary>
        public void Initialize(Stream inputTableStream, Stream inputHeaderStream)
        {
            _inputHeaderStream = inputHeaderStream;
            _inputHeaderReader =
                new BinaryReader(new BufferedStream(_inputHeaderStream));
            _inputTableStream = inputTableStream;
            _inputTableReader =
                new BinaryReader(new BufferedStream(_inputTableStream));
            _currentRow = new BinaryTableRow();

            ReadHeader();
            CloseHeader();
        }

        public string IDColumnName { get; private set; }

        public ITableRow Current
        {
            get { return _currentRow; }
        }

        /// <summary>
        /// Values of one row read: ColumnValues is a fresh array per row, in column order.
        /// </summary>
        public class BinaryTableRow : ITableRow
        {
            public string ID { get; set; }

            public object[] ColumnValues { get; set; }

            public int RowIndex
            {
                get;
                set;
            }
        }

        public class BinaryTableColumn : ITableColumn
        {
            public string Name { get; private set; }
            public string DisplayName { get; private set; }

            public Type Type { get; private set; }

            public int ColumnIndex { get; private set; }

            /// <summary>
            /// Maps the stored type name to a Type by comparing it with the framework's full type
            /// name, such as System.Int32; any other name throws NotSupportedException.
            /// </summary>
            public BinaryTableColumn(int idx, string type, string displayName, string name)
            {
                ColumnIndex = idx;

                DisplayName = Utils.ReplaceGenderText(displayName);
                Name = name;

                if (type == typeof(string).ToString())
                {
                    Type = typeof(string);
                    return;
                }

                if (type == typeof(int).ToString())
                {
                    Type = typeof(int);
                    return;
                }

                if (type == typeof(long).ToString())
                {
                    Type = typeof(long);
                    return;
                }

                if (type == typeof(float).ToString())
                {
                    Type = typeof(float);
                    return;
                }

                if (type == typeof(double).ToString())
                {
                    Type = typeof(double);
                    return;
                }

                throw new NotSupportedException(string.Format("The type {0} is not supported.", type));
            }
        }

        /// <summary>
        /// Closes both readers and their streams; the guarded closes make repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            CloseHeader();
            CloseData();
        }

        /// <summary>
        /// Reads the next row from wherever the data stream currently is, without seeking, so it
        /// relies on the stream being in step with _rowIndex. After GetRow(int), reading continues
        /// with the row after the one fetched.
        /// </summary>
        public bool MoveNext()
        {
            if (_rowIndex == RowCount)
            {
                return false;
            }

            GetRow();

            _rowIndex++;

            return true;
        }

        /// <summary>
        /// Seeks to rowIndex * RowSize, reads that row into Current and leaves _rowIndex one past
        /// it. An index at or past RowCount returns false and leaves the position as it was.
        /// Example: with 17-byte rows, index 2 seeks to byte 34.
        /// </summary>
        public bool GetRow(int rowIndex)
        {
            if (rowIndex >= RowCount)
            {
                return false;
            }

            _rowIndex = rowIndex;

            int pos = _rowIndex * _rowSize;

            _inputTableReader.BaseStream.Position = pos;
            GetRow();

            _rowIndex++;

            return true;
        }

        private void GetRow()
        {
            // When no row ids were loaded, the ID is null.
            _currentRow.ID = _rowIds != null ? _rowIds[_rowIndex] : null;
            _currentRow.RowIndex = _rowIndex;
            // A new array per row, so a values array taken from an earlier row keeps its contents.
            _currentRow.ColumnValues = new object[_columns.Count];

            for (int i = 0; i < _columns.Count; i++)
            {
                _currentRow.ColumnValues[i] = _valueReaders[i].ReadValue(_inputTableReader);
            }
        }

        /// <summary>
        /// Rewinds both the row counter and the data stream so that MoveNext starts again at row 0.
        /// </summary>
        public void Reset()
        {
            _rowIndex = 0;
            _inputTableReader.BaseStream.Seek(0, SeekOrigin.Begin);
        }
    }
}
