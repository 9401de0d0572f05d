using System;
using System.IO;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_Library.DataAccess.Binary
{
    /// <summary>
    /// Reads the binary sample sheet of SampleInfo.SaveToBinary: the row count, the ID column name,
    /// the names of AllColumns, then per sample the file name followed by one string per column.
    /// Rows are read one at a time from the stream.
    /// </summary>
    public class SampleInfoBinaryTableReader : ISampleInfoBinaryTableReader
    {
        public static readonly ITableColumn IdColumn = new TableColumn<string>("cel_files", "cel_files", -1);

        /// <summary>
        /// Same order as SampleInfo.WriteSample writes the values after the file name.
        /// </summary>
        public static readonly ITableColumn[] AllColumns =
        {
            new TableColumn<string>("zensaro-plate-barcode", "zensaro-plate-barcode", 0),
            new TableColumn<string>("zensaro-plate-peg-wellposition", "zensaro-plate-peg-wellposition", 1),
            new TableColumn<string>("cel_filepath", "cel_filepath", 2),
            new TableColumn<string>("cel_file_identifier", "cel_file_identifier", 3),
            new TableColumn<string>("zensaro-array-id", "zensaro-array-id", 4)
        };

        private BinaryReader _reader;
        private int _rowsRead;

        public ITableColumn[] Columns => AllColumns;

        public int RowCount { get; private set; }

        public string IDColumnName => IdColumn.Name;

        public ITableRow Current { get; private set; }

        object System.Collections.IEnumerator.Current => Current;

        /// <summary>
        /// Reads the header; a header whose column names differ from AllColumns throws
        /// InvalidSampleTableHeaderException.
        /// </summary>
        public void Initialize(Stream stream)
        {
            _reader = new BinaryReader(stream);
            try
            {
                RowCount = _reader.ReadInt32();
                var idColumnName = _reader.ReadString();
                if (idColumnName != IdColumn.Name)
                {
                    throw new InvalidSampleTableHeaderException(string.Format("Unexpected ID column \"{0}\".", idColumnName));
                }
                foreach (var column in AllColumns)
                {
                    var name = _reader.ReadString();
                    if (name != column.Name)
                    {
                        throw new InvalidSampleTableHeaderException(string.Format("Unexpected column \"{0}\", expected \"{1}\".", name, column.Name));
                    }
                }
            }
            catch (EndOfStreamException ex)
            {
                throw new InvalidSampleTableHeaderException("The sample table header is incomplete.", ex);
            }
            _rowsRead = 0;
            Current = null;
        }

        public bool MoveNext()
        {
            if (_rowsRead >= RowCount)
            {
                Current = null;
                return false;
            }

            var id = _reader.ReadString();
            var values = new object[AllColumns.Length];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = _reader.ReadString();
            }
            Current = new TableRow(id, values, _rowsRead++);
            return true;
        }

        /// <summary>
        /// Rows are read forward from the stream only.
        /// </summary>
        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            _reader?.Dispose();
            _reader = null;
        }
    }
}
