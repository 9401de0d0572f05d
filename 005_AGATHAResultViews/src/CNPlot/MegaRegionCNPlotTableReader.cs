using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Reader for Mega Regions CN Plot table.
    /// </summary>
    internal class MegaRegionCNPlotTableReader : CollectionTableReader
    {
        private readonly IAnalysisResult _analysisResult;
        private readonly TableVM _sampleTableVM;
        
        public MegaRegionCNPlotTableReader(IAnalysisResult analysisResult, 
            TableVM sampleTableVM,
            IReadOnlyList<string> cnRegionList) : base("cel_files") 
        {
            _analysisResult = analysisResult;
            _sampleTableVM = sampleTableVM;
            CNRegionKeys = cnRegionList;
        }

        public IReadOnlyList<string> CNRegionKeys { get; }
        
        /// <summary>
        /// Initialize the reader.
        /// </summary>
        protected override void InitializeReader()
        {
            //
            // Step 1: Read CN Region Values.
            //
            ITableReaderEx cnRegionReader = _analysisResult.GetCNSegmentsTableReader();
            cnRegionReader.Initialize();

            int cnRegionColumnIndex = -1;
            int totalCNStateColumnIndex = -1;
            int originalColumnCount = cnRegionReader.Columns.Length;
            // The layout is: the sample file name at 0, the CN segment columns shifted up by one,
            // then Sample_CN_State at count-2 and the plate barcode at count-1. For 5 source
            // columns that gives 8.
            int columnCount = originalColumnCount + 3; // new column Sample_CN_State + 2 more extra ones from main sample
          
            Columns = new ITableColumn[columnCount];
            Columns[0] = new TableColumn<string>("cel_files", "Sample Filename", 0);
            for (int i = 0; i < originalColumnCount; i++)
            {
                var existingColumn = cnRegionReader.Columns[i];
                Columns[i + 1] = CreateTableColumn(existingColumn.Name, existingColumn.Type, existingColumn.ColumnIndex + 1, existingColumn.DisplayName);

                if (string.Equals(cnRegionReader.Columns[i].Name, "CN_Region", StringComparison.InvariantCultureIgnoreCase))
                {
                    cnRegionColumnIndex = i;
                }
                else if (string.Equals(cnRegionReader.Columns[i].Name, "CN_State", StringComparison.InvariantCultureIgnoreCase))
                {
                    totalCNStateColumnIndex = i;
                }
            }
            Columns[columnCount - 2] = new TableColumn<string>("Sample_CN_State", "Sample CN State", columnCount - 2);
            Columns[columnCount - 1] = new TableColumn<string>("zensaro-plate-barcode", "Plate Barcode", columnCount - 1);

            // A missing CN_State column is not checked here, so reading row states would fail with
            // index -1.
            if (cnRegionColumnIndex < 0)
            {
                throw new ArgumentException($"{"CN_Region"} column was not found in CN Calls reader. " +
                    $"Check content of the file {_analysisResult.FirstPartThatExists(new[] { "CNData\\AxiomCN.cnregioncalls.txt", "CNData\\AxiomCNVMix.cnregioncalls.txt" })}.");
            }
            
            //
            // Step 2: Read Barcode values for samples
            //
            var barcodeRetriever = _sampleTableVM.AllColumns
                .Single(c => c.ColumnKey == "zensaro-plate-barcode")
                .GetStringValueRetriever();

            // key - sample name; value - list of unique CN State values in all rows for the sample
            var cnStatesPerSample = new Dictionary<string, IList<string>>();

            //
            // Step 3: Copy over rows from other table readers
            //
            var rowID = 0;
            // Rows are kept only for listed regions. A null list keeps all of them, but the table
            // VM always passes a non-null list, so an empty list keeps no rows.
            for (int i = 0; i < cnRegionReader.RowCount; i++)
            {
                ITableRow existingRow = cnRegionReader.Rows[i];
                object[] values = new object[Columns.Length];
                values[0] = existingRow.ID; 
                for (int ii = 0; ii < originalColumnCount; ii++)
                {
                    values[ii + 1] = existingRow.ColumnValues[ii];
                }

                // filter out undesired cn region if cn region is not listed.
                var cnRegionName = existingRow.ColumnValues[cnRegionColumnIndex].ToString();
                if (CNRegionKeys == null || CNRegionKeys.Any(key => string.Equals(cnRegionName, key, StringComparison.InvariantCultureIgnoreCase)))
                {
                    var cnState = existingRow.ColumnValues[totalCNStateColumnIndex].ToString();
                    if (!cnStatesPerSample.ContainsKey(existingRow.ID))
                    {
                        cnStatesPerSample[existingRow.ID] = new List<string>();
                    }
                    cnStatesPerSample[existingRow.ID].Add(cnState);

                    // Fill in plate barcode
                    var sampleName = existingRow.ID;
                    // Finds the sample row by ID, ignoring case. This is a linear search for every
                    // kept row.
                    var barcode = GetBarcode(_sampleTableVM.FullCollection.FirstOrDefault(row1 => 
                        string.Equals(row1.ID, sampleName, StringComparison.InvariantCultureIgnoreCase)), barcodeRetriever);
                    values[values.Length - 1] = barcode;    // Barcode

                    // Row IDs are 1-based strings ("1", "2", ...) while the stored row index stays
                    // 0-based.
                    _rows.Add(new TableRow((rowID + 1).ToString("D"), values, rowID++));
                }
            }

            // step 4: Fill-in CN State
            // Go over cn state values for each sample, and figure out the if all cn states for the sample
            // are the same.
            var sampleToCNStateMap = cnStatesPerSample.ToDictionary(item => item.Key, item => {
                var sampleCNStates = item.Value.Distinct().ToList();
                // A sample whose regions give more than one distinct state is shown as "N/A".
                if (sampleCNStates.Count != 1)
                {
                    // Handles more than 1 and below 1 (should not happen)
                    return "N/A";
                }
                else
                {
                    return sampleCNStates[0];
                }
            });

            // Go over all values for samples in the result table, and update CN State with 
            // corresponding value of samples.
            foreach (ITableRow row in _rows)
            {
                var sampleName = row.ColumnValues[0].ToString();
                // Each sample has states from its own kept rows, so the fallback only covers a
                // name not found in the map.
                row.ColumnValues[columnCount - 2] = sampleToCNStateMap.ContainsKey(sampleName) ?
                    sampleToCNStateMap[sampleName] : "N/A";
            }

            // The base setup runs on the finished columns and rows, so it has to come last.
            base.InitializeReader(); // Must be called at the end
        }

        private static string GetBarcode(RowVM current, IValueRetriever<string> barcodeRetriever)
        {
            if (!barcodeRetriever.TryGetValue(current, out var barcode))
            {
                // The failing row is attached to the exception Data for diagnosis.
                throw new InvalidOperationException("Unable to retreive barcode value for current row")
                {
                    Data = { { "Row", current } }
                };
            }

            return barcode;
        }
    }
}
