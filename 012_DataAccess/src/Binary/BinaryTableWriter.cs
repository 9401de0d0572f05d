/*
 * Serializes a table from an ITableReader into a fixed-width binary data stream plus a header
 * stream, or rewrites chosen rows of an existing binary table. Write builds the header, writes
 * every row, then goes back to the header to record where the per-column string tables start and
 * writes them there. Update reads the existing header and string tables through a
 * BinaryTableReader and checks that the column layouts match. It then merges each update row into
 * the stored row and rewrites that row at its offset. Strings are stored as Int32 indices into
 * tables that grow while rows are written, so the tables come last, and either call ends by
 * closing every stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess.Binary
{
    /// <summary>
    /// Writes the rows of an ITableReader to a binary data stream and a binary header stream,
    /// or updates an existing binary table with the rows of an ITableReader.
    /// </summary>
    public class BinaryTableWriter : IDisposable
    {
        /// <summary>
        /// The existing binary table opened from the input streams; it stays null when the
        /// constructor did not get both input streams, and Update dereferences it.
        /// </summary>
        private BinaryTableReader _dataReader;
        private ITableReader _tableReader;

        /// <summary>
        /// Both writers wrap a BufferedStream over the caller's stream, so pending bytes are
        /// flushed when the writer is closed.
        /// </summary>
        private BinaryWriter _outputHeaderWriter;
        private BinaryWriter _outputWriter;

        private Stream _outputHeaderStream;
        private Stream _outputStream;

        /// <summary>
        /// Byte offset in the header where the string tables start; it is also written as the
        /// header's first Int32.
        /// </summary>
        private int _stringToIndexMapPosition;
        /// <summary>
        /// For each string column name, a map from each distinct string to the Int32 index stored
        /// in the data rows.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> _stringToIndexMap;

        /// <summary>
        /// Maps an update-table column index to a binary-table column index; VerifyColumns builds
        /// it and MergeRows reads it.
        /// </summary>
        private Dictionary<int, int> _columnMap;

        /// <summary>
        /// Pairs each column of the binary table with the update-table column that has the same
        /// ColumnIndex, and throws when the name, type or display name differ. Because pairing is
        /// by equal index, each entry maps an index to itself.
        /// </summary>
        private void VerifyColumns()
        {
            _columnMap = new Dictionary<int, int>();

            foreach (BinaryTableReader.BinaryTableColumn col in _dataReader.TableColumns)
            {
                var cols = _tableReader.Columns
                    .Where(x => x.ColumnIndex == col.ColumnIndex);

                if (cols == null)
                {
                    throw new Exception("Column not found.");
                }
                var enumerator = cols.GetEnumerator();
                enumerator.MoveNext();
                var tableColumn = enumerator.Current;

                if (tableColumn.Name != col.Name ||
                    tableColumn.Type != col.Type ||
                    tableColumn.DisplayName != col.DisplayName
                    )
                {
                    throw new Exception("Column mismatch.");
                }

                _columnMap[tableColumn.ColumnIndex] = col.ColumnIndex;
            }
        }

        /// <summary>
        /// Inverts the reader's index-to-string tables into string-to-index maps, so WriteRow
        /// reuses existing indices and appends new strings after them, and keeps the header offset
        /// where the tables will be rewritten.
        /// </summary>
        private void CreateStringIndexMapFromHeader()
        {
            _stringToIndexMap = new Dictionary<string, Dictionary<string, int>>();
            _stringToIndexMapPosition = _dataReader.StringToIndexMapPosition;

            foreach (var kvp in _dataReader.StringToIndexMap)
            {
                var indexToStringMap = new Dictionary<string, int>();
                foreach (var kvp2 in kvp.Value)
                {
                    indexToStringMap[kvp2.Value] = kvp2.Key;
                }

                _stringToIndexMap[kvp.Key] = indexToStringMap;
            }
        }

        /// <summary>
        /// The order matters: the header must be read before its string tables and columns are
        /// used, and rows must be written before the string tables because new strings are added
        /// while rows are written. It needs the input streams given to the constructor, and it
        /// closes every stream at the end.
        /// </summary>
        public void Update()
        {
            _dataReader.ReadHeader( false );

            CreateStringIndexMapFromHeader();

            VerifyColumns();

            UpdateData();

            WriteStringIndexMapToHeader();

            CloseAllFiles();
        }

        /// <summary>
        /// Header layout: an Int32 placeholder, the column count, the row count and the ID column
        /// name; then for each column its index, type name, display name and name; then every row's
        /// ID in reader order. It also creates the empty string map for each string column that
        /// WriteRow looks up.
        /// </summary>
        private void WriteHeader()
        {
            _stringToIndexMap = new Dictionary<string, Dictionary<string, int>>();

            _outputHeaderWriter.Write(0);   //this will be set at the end.

            _outputHeaderWriter.Write(_tableReader.Columns.Length);
            _outputHeaderWriter.Write(_tableReader.RowCount);
            _outputHeaderWriter.Write(_tableReader.IDColumnName);
            foreach (ITableColumn col in _tableReader.Columns)
            {
                _outputHeaderWriter.Write(col.ColumnIndex);
                _outputHeaderWriter.Write(col.Type.ToString());
                _outputHeaderWriter.Write(col.DisplayName);
                _outputHeaderWriter.Write(col.Name);

                if (col.Type == typeof(string))
                {
                    _stringToIndexMap[col.Name] = new Dictionary<string, int>();
                }
            }

            _tableReader.Reset();

            //write out the IDs in the header.
            while (_tableReader.MoveNext())
            {
                _outputHeaderWriter.Write(_tableReader.Current.ID);
            }

            // The string tables go right after the IDs. Position on the BufferedStream includes
            // bytes that are still buffered.
            _stringToIndexMapPosition = (int)_outputHeaderWriter.BaseStream.Position;
        }

        /// <summary>
        /// The header comes first because it creates the string maps, the rows come next because
        /// they fill those maps, and then the tables and their offset are written into the header.
        /// </summary>
        public void Write()
        {
            WriteHeader();

            WriteData();

            WriteStringIndexMapToHeader();

            CloseAllFiles();
        }

        /// <summary>
        /// Seeks back to overwrite the leading offset, then writes at that offset the map count
        /// followed by each column's name, entry count and string/index pairs. For example, column
        /// "Gene" holding A→0 and B→1 writes "Gene", 2, "A", 0, "B", 1. The map is emptied
        /// afterward.
        /// </summary>
        private void WriteStringIndexMapToHeader()
        {
            _outputHeaderWriter.Seek(0, SeekOrigin.Begin);
            _outputHeaderWriter.Write(_stringToIndexMapPosition);

            _outputHeaderWriter.Seek(_stringToIndexMapPosition, SeekOrigin.Begin);

            _outputHeaderWriter.Write(_stringToIndexMap.Count);

            foreach (var kvp in _stringToIndexMap)
            {
                _outputHeaderWriter.Write(kvp.Key);
                _outputHeaderWriter.Write(kvp.Value.Count);
                foreach (var kvp2 in kvp.Value)
                {
                    _outputHeaderWriter.Write(kvp2.Key);
                    _outputHeaderWriter.Write(kvp2.Value);
                }
            }

            _stringToIndexMap.Clear();
        }

        private void WriteData()
        {
            _tableReader.Reset();

            while (_tableReader.MoveNext())
            {
                WriteRow(_tableReader.Current);
            }
        }

        /// <summary>
        /// Rewrites only the rows in the update table, each at RowIndex * RowSize in the output
        /// data stream. position tracks where the last write ended, so consecutive rows skip the
        /// seek. For example, with RowSize 20 and rows 3 then 4, row 3 seeks to 60 and ends at 80,
        /// and row 4 starts at 80 without a seek.
        /// </summary>
        private void UpdateData()
        {
            _tableReader.Reset();

            long position = 0;

            //force a seek, since we may be seek'ing in the output.
            _outputWriter.BaseStream.Seek(position, SeekOrigin.Begin);

            while (_tableReader.MoveNext())
            {
                //get the current value from our update table.
                var rowFromUpdateTable = _tableReader.Current;

                //get the row we need to set.
                _dataReader.GetRow(rowFromUpdateTable.RowIndex);

                //get the current value from our input table.
                ITableRow rowFromInputTable = _dataReader.Current;
                MergeRows(rowFromUpdateTable, rowFromInputTable);

                int newPosition = rowFromInputTable.RowIndex * _dataReader.RowSize;
                if (newPosition != position)
                {
                    _outputWriter.BaseStream.Seek(newPosition, SeekOrigin.Begin);
                }

                //write the updated data to the output.
                WriteRow(rowFromInputTable);

                position = newPosition + _dataReader.RowSize;
            }
        }

        /// <summary>
        /// Copies each value of the update row into the stored row at the mapped column; an index
        /// missing from _columnMap makes the lookup throw KeyNotFoundException.
        /// </summary>
        private void MergeRows(ITableRow inputRow, ITableRow outputRow)
        {
            for (int i = 0; i < inputRow.ColumnValues.Length; i++)
            {
                outputRow.ColumnValues[_columnMap[i]] = inputRow.ColumnValues[i];
            }
        }

        /// <summary>
        /// Each column has a fixed width, so every row has the same size. A string is an Int32
        /// index, with -1 for null or a non-string value; an int is a flag byte plus an Int32 (5
        /// bytes); a long is a flag byte plus an Int64 (9 bytes); a float takes 4 bytes and a
        /// double 8, with NaN for null. Types are taken by position from the update table's
        /// columns.
        /// </summary>
        private void WriteRow(ITableRow row)
        {
            for (int i = 0; i < row.ColumnValues.Length; i++)
            {
                object value = row.ColumnValues[i];

                if (_tableReader.Columns[i].Type == typeof(string))
                {
                    string valueAsString = value as string;

                    if (valueAsString == null)
                    {
                        _outputWriter.Write(-1);
                        continue;
                    }

                    Dictionary<string, int> currMap =
                        _stringToIndexMap[_tableReader.Columns[i].Name];

                    int stringIndex;

                    // A new string takes the next index, Count; with A→0 and B→1 already stored, C
                    // gets 2.
                    if (!currMap.TryGetValue(valueAsString, out stringIndex))
                    {
                        stringIndex = currMap.Count;
                        currMap[valueAsString] = stringIndex;
                    }

                    _outputWriter.Write(stringIndex);
                }
                else if (_tableReader.Columns[i].Type == typeof(int))
                {
                    if (value == null)
                    {
                        _outputWriter.Write((byte)0);
                        _outputWriter.Write(0); //default for null.
                        continue;
                    }

                    int valueAsInt = (int)value;
                    _outputWriter.Write((byte)1);
                    _outputWriter.Write(valueAsInt);
                }
                else if (_tableReader.Columns[i].Type == typeof(long))
                {
                    if (value == null)
                    {
                        _outputWriter.Write((byte)0);
                        _outputWriter.Write((long)0); //default for null.
                        continue;
                    }

                    long valueAsLong = (long)value;
                    _outputWriter.Write((byte)1);
                    _outputWriter.Write(valueAsLong);
                }
                else if (_tableReader.Columns[i].Type == typeof(float))
                {
                    float valueAsFloat = value == null ? float.NaN : (float)value;
                    _outputWriter.Write(valueAsFloat);
                }
                else if (_tableReader.Columns[i].Type == typeof(double))
                {
                    double valueAsDouble = value == null ? double.NaN : (double)value;
                    _outputWriter.Write(valueAsDouble);
                }
                else
                {
                    // Any other type throws, after the earlier columns of the row have already
                    // been written.
                    throw new NotSupportedException(string.Format("The type {0} is not supported.",
                        _tableReader.Columns[i].Type.ToString()));
                }
            }
        }

        /// <summary>
        /// Wraps both outputs in buffered writers. An existing table is opened only when both input
        /// streams are given, through the BinaryTableReader resolved from Bootstrapper.
        /// </summary>
        public BinaryTableWriter(
            ITableReader tableReader,
            Stream outputStream,
            Stream outputHeaderStream,
            Stream inputStream = null,
            Stream inputHeaderStream = null
            )
        {
            _tableReader = tableReader;

            _outputHeaderStream = outputHeaderStream;
            _outputHeaderWriter = new BinaryWriter(new BufferedStream(outputHeaderStream));

            _outputStream = outputStream;
            _outputWriter = new BinaryWriter(new BufferedStream(outputStream));

            if (inputStream != null && inputHeaderStream != null)
            {
                _dataReader = (BinaryTableReader)Bootstrapper.Resolve<IBinaryTableReader>();
                _dataReader.Initialize(inputStream, inputHeaderStream);
            }
        }

        /// <summary>
        /// Closing the writers flushes their buffers before the streams close. Each field is set to
        /// null, so a later call, such as Dispose after Write, skips what is already closed.
        /// </summary>
        private void CloseAllFiles()
        {
            if (_outputHeaderWriter != null)
            {
                _outputHeaderWriter.Close();
            }
            _outputHeaderWriter = null;

            if (_outputWriter != null)
            {
                _outputWriter.Close();
            }
            _outputWriter = null;

            if (_outputHeaderStream != null)
            {
                _outputHeaderStream.Close();
            }
            _outputHeaderStream = null;

            if (_outputStream != null)
            {
                _outputStream.Close();
            }
            _outputStream = null;

            //closes the input file as well, if present.
            if (_dataReader != null)
            {
                _dataReader.Dispose();
            }
            _dataReader = null;
        }

        /// <summary>
        /// Can follow Write or Update because CloseAllFiles skips fields that are null; it also
        /// empties and drops the column and string maps.
        /// </summary>
        public void Dispose()
        {
            CloseAllFiles();

            if (_columnMap != null)
            {
                _columnMap.Clear();
            }
            _columnMap = null;

            if (_stringToIndexMap != null)
            {
                _stringToIndexMap.Clear();
            }
            _stringToIndexMap = null;
        }
    }
}
