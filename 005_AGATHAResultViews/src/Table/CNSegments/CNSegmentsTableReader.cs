using System.Collections.Generic;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.CNSegments
{
    /// <summary>
    /// Reader for CN_Segments table.
    /// </summary>
    /// <seealso cref="DataAccess.CollectionTableReader" />
    /// <seealso cref="DataAccess.Interfaces.ICNSegmentsTableReader" />
    public class CNSegmentsTableReader : CollectionTableReader, ICNSegmentsTableReader
    {
        /// <summary>
        /// The analysis result
        /// </summary>
        private IAnalysisResult _analysisResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="CNSegmentsTableReader"/> class.
        /// </summary>
        public CNSegmentsTableReader()
        {
        }

        /// <summary>
        /// Gets the ID keys.
        /// </summary>
        /// <value>
        /// The ID keys.
        /// </value>
        public IList<string> IdKeys { get; protected set; }

        /// <summary>
        /// Initializes the specified analysis result.
        /// </summary>
        /// <param name="analysisResult">The analysis result.</param>
        /// <param name="selectedSamples">Filter to selected samples.</param>
        public void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples)
        {
            // The selected-sample list is kept as given and later read back through
            // SelectedSamples; null means no filter, while an empty list keeps no rows.
            _analysisResult = analysisResult;
            IdKeys = selectedSamples;

            // The base is initialized with "Id" as the ID key before the columns and rows below
            // are filled in.
            Initialize("Id");

            var tableReader = (ITableReaderEx)_analysisResult.GetCNSegmentsTableReader();
            var columnCount = tableReader.Columns.Length;
            // One extra column is prepended for the sample filename, so every source column index
            // shifts by one, e.g. source column 2 lands at position 3.
            var totalColumnCount = columnCount + 1;

            Columns = new ITableColumn[totalColumnCount];
            Columns[0] = new TableColumn<string>("cel_files", "Sample Filename", 0);

            for (var ii = 0; ii < columnCount; ii++)
            {
                var tableColumn = tableReader.Columns[ii];
                // ColumnIndex is shifted by one too, so that it matches the column's position in
                // the widened array.
                Columns[ii + 1] =
                    CreateTableColumn(tableColumn.Name, tableColumn.Type, tableColumn.ColumnIndex + 1, tableColumn.DisplayName);
            }

            var index = 0;
            for (var kk = 0; kk < tableReader.RowCount; ++kk)
            {
                var row = tableReader.Rows[kk];
                // A row is kept when its ID matches a selected sample exactly (ordinal,
                // case-sensitive); duplicate selections still keep each row once.
                if (IdKeys == null || IdKeys.Any(key => string.Equals(row.ID, key)))
                {
                    var columnValues = new object[totalColumnCount];
                    // The row ID fills the prepended "cel_files" column.
                    columnValues[0] = row.ID;
                    for (var jj = 0; jj < columnCount; ++jj)
                    {
                        columnValues[jj + 1] = row.ColumnValues[jj];
                    }

                    // Row keys count from 1 over the kept rows only, so the third kept row gets
                    // key "3" and position 2, whatever its source index.
                    _rows.Add(new TableRow((index + 1).ToString("D"), columnValues, index++));
                }
            }

            // The enumerator is taken only after all rows are added, since adding to a List
            // afterwards would invalidate it.
            _rowEnum = _rows.GetEnumerator();
        }
    }
}
