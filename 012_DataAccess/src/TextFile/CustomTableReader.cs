using System;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Text table with a caller-given ID column and value columns. Reading a file keeps only the
    /// named columns, each at its place in columnNames, so a file with columns in another order or
    /// with more columns gives rows of the same layout. Initialize() starts an empty table of those
    /// columns to be filled with CreateRow and written with TextTableWriter.
    /// </summary>
    public class CustomTableReader : TextTableReader
    {
        private readonly string[] _columnNames;

        public CustomTableReader(string idColumnName, string[] columnNames, string[] idColumnAlternativeNames)
        {
            IDColumnName = idColumnName;
            _columnNames = columnNames;
            idColumnAlternativeName = idColumnAlternativeNames;
        }

        public void Initialize()
        {
            InitializeColumns(_columnNames);
        }

        /// <summary>
        /// Names not in columnNames give no column; the others take their place in columnNames as
        /// ColumnIndex.
        /// </summary>
        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            var index = Array.IndexOf(_columnNames, name);
            if (index < 0)
            {
                return null;
            }

            return base.CreateColumn(name, index, textColumnIndex);
        }
    }
}
