/*
 * Reads the CN segments table from the analysis result and narrows it to the selected samples.
 * InitializeReader prepends a Sample Filename column, keyed cel_files and filled from each inner
 * row's ID. It also shifts every inner column right by one and numbers the kept rows from 1.
 */
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AGATHA_ResultViews.Table
{
    public class CNSegmentsTableReader : CollectionTableReader
    {
        private readonly IAnalysisResult _analysisResult;

        #region Constructors
        public CNSegmentsTableReader(IAnalysisResult analysisResult, IList<string> selectedSamples)
            : base("Id")
        {
            _analysisResult = analysisResult;
            // A null selection becomes an empty list, so no rows pass the filter when nothing is
            // selected.
            IdKeys = new ReadOnlyCollection<string>(selectedSamples ?? new List<string>());
        }
        #endregion Constructors

        #region Properties
        public IReadOnlyList<string> IdKeys { get; }
        #endregion Properties

        #region Overrides
        protected override void InitializeReader()
        {
            ITableReaderEx tableReader = _analysisResult.GetCNSegmentsTableReader();
            tableReader.Initialize();
            
            int originalColumnCount = tableReader.Columns.Length;
            int columnCount = originalColumnCount + 1;
            Columns = new ITableColumn[columnCount];
            Columns[0] = new TableColumn<string>("cel_files", "Sample Filename", 0);
            for(int i = 0; i < originalColumnCount; i++)
            {
                ITableColumn originalColumn = tableReader.Columns[i];
                // Inner column i lands in slot i + 1 with its column index raised by one, making
                // room for column 0.
                Columns[i + 1] = CreateTableColumn(originalColumn.Name, originalColumn.Type, originalColumn.ColumnIndex + 1, originalColumn.DisplayName);
            }

            int curId = 0;
            for (int i = 0; i < tableReader.RowCount; i++)
            {
                ITableRow row = tableReader.Rows[i];
                if (IdKeys == null || IdKeys.Any(key => string.Equals(row.ID, key)))
                {
                    object[] columnValues = new object[columnCount];
                    columnValues[0] = row.ID;
                    for (int j = 0; j < originalColumnCount; j++)
                        columnValues[j + 1] = ((object[])row.ColumnValues)[j];
                    // Row IDs are 1-based text while indices are 0-based; for example, the first
                    // kept row gets ID "1" with index 0.
                    _rows.Add(new TableRow((curId + 1).ToString(@"D"), columnValues, curId++));
                }
            }
            base.InitializeReader();
        }
        #endregion Overrides
    }
}
