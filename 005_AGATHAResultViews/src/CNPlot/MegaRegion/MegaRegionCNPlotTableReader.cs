/*
 * Builds the CN plot table in memory from the CN segments reader, keeping only rows whose
 * CN_Region matches one of CNRegionKeys, ignoring case. Initialize must run before the rows are
 * read: it lays out the columns, copies each kept row, adds the sample's plate barcode taken from
 * the sample table, and stamps a per-sample CN state. That state is the one distinct CN_State of
 * the sample's kept rows, or "N/A" otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// Reads CN segment rows of the selected CN regions.
    /// </summary>
    public class MegaRegionCNPlotTableReader : CollectionTableReader, IMegaRegionCNPlotTableReader
    {
        private IAnalysisResult _analysisResult;
        private ITableVM _sampleTableVM;
        public IReadOnlyList<string> CNRegionKeys { get; protected set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MegaRegionCNPlotTableReader()
        {
        }

        [SuppressMessage(
                 "ReSharper",
                 "ExcessiveIndentation",
                 Justification = "Indentation is ok.")]
        public void Initialize(
                IAnalysisResult analysisResult,
                ITableVM sampleTableVM,
                IReadOnlyList<string> cnRegionList)
        {
            _analysisResult = analysisResult;
            _sampleTableVM = sampleTableVM;
            CNRegionKeys = cnRegionList;
            Initialize("cel_files");

            // Layout is the sample ID in column 0, the reader's n columns shifted one to the
            // right, then Sample_CN_State at n+1 and the plate barcode at n+2.
            using (ITableReaderEx reader = _analysisResult.GetCNSegmentsTableReader())
            {
                int cnRegionIndex = -1;
                int cnStateIndex = -1;
                int numCNColumns = reader.Columns.Length;
                // For example, a reader with 5 columns gives 8 columns: ID at 0, the CN columns at
                // 1 to 5, the state at 6 and the barcode at 7.
                int numTotalColumns = numCNColumns + 3;

                Columns = new ITableColumn[numTotalColumns];
                Columns[0] = new TableColumn<string>(
                        "cel_files",
                        "Sample Filename",
                        0);

                for (var i = 0; i < numCNColumns; ++i)
                {
                    ITableColumn originalColumn = reader.Columns[i];

                    // The original column index is shifted by one to make room for the sample ID
                    // column in slot 0.
                    Columns[i + 1] = CreateTableColumn(
                        originalColumn.Name,
                        originalColumn.Type,
                        originalColumn.ColumnIndex + 1,
                        originalColumn.DisplayName);

                    if (string.Equals(reader.Columns[i].Name,"CN_Region", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cnRegionIndex = i;
                    }

                    if (string.Equals(reader.Columns[i].Name, "CN_State", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cnStateIndex = i;
                    }
                }

                Columns[numTotalColumns - 2] = new TableColumn<string>("Sample_CN_State", "Sample CN State", numTotalColumns - 2);
                Columns[numTotalColumns - 1] = new TableColumn<string>("zensaro-plate-barcode", "Plate Barcode", numTotalColumns - 1);

                // Rows cannot be filtered by region without CN_Region, so its absence stops
                // loading with an error that names the first region calls file found.
                if (cnRegionIndex < 0)
                {
                    throw new ArgumentException(
                            "CN_Region column was not found in CN Calls reader. Check content of the file " + _analysisResult.FirstPartThatExists("CNData\\AxiomCN.cnregioncalls.txt", "CNData\\AxiomCNVMix.cnregioncalls.txt") + ".");
                }

                // Single throws unless the sample table has exactly one column with the key
                // zensaro-plate-barcode.
                var barcodeRetriever = _sampleTableVM.AllColumns.Single(c => c.ColumnKey == "zensaro-plate-barcode").GetStringValueRetriever();

                var sampleCNStates = new Dictionary<string, IList<string>>();
                var rowIndex = 0;
                for (var r = 0; r < reader.RowCount; ++r)
                {
                    ITableRow originalRow = reader.Rows[r];
                    object[] values = new object[numTotalColumns];
                    values[0] = originalRow.ID;

                    for (var c = 0; c < numCNColumns; ++c)
                    {
                        values[c + 1] = originalRow.ColumnValues[c];
                    }

                    var cnRegionName = originalRow.ColumnValues[cnRegionIndex].ToString();

                    // A null key list keeps every row, while an empty list keeps none.
                    if (CNRegionKeys == null || CNRegionKeys.Any(key => string.Equals(cnRegionName, key, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        var cnStateName = originalRow.ColumnValues[cnStateIndex].ToString();
                        // CN states are collected only from kept rows, so the per-sample state
                        // reflects the selected regions alone.
                        if (!sampleCNStates.ContainsKey(originalRow.ID))
                        {
                            sampleCNStates[originalRow.ID] = new List<string>();
                        }
                        sampleCNStates[originalRow.ID].Add(cnStateName);

                        var sampleName = originalRow.ID;
                        // The barcode comes from the first sample table row whose ID matches
                        // case-insensitively; GetBarcode throws if the retriever cannot read it.
                        var barcode = GetBarcode(_sampleTableVM.FullCollection.FirstOrDefault(row1 => String.Equals(row1.ID, sampleName, StringComparison.InvariantCultureIgnoreCase)), barcodeRetriever);
                        values[numTotalColumns - 1] = barcode;

                        // Kept rows get IDs "1", "2" and so on, counted only over kept rows.
                        _rows.Add(new TableRow((rowIndex + 1).ToString("D"), values, rowIndex++));
                    }
                }

                // States collapse per sample: "2","2" gives "2", while "2","3" gives "N/A".
                var sampleCNStatesByID = sampleCNStates.ToDictionary(item => item.Key, item => { var items = item.Value.Distinct().ToList(); return items.Count != 1 ? "N/A" : items[0]; });

                foreach (var row in _rows)
                {
                    var id = row.ColumnValues[0].ToString();
                    // All kept rows have an entry, so the "N/A" fallback only applies to an ID
                    // missing from the map.
                    row.ColumnValues[numTotalColumns - 2] = sampleCNStatesByID.ContainsKey(id) ? sampleCNStatesByID[id] : "N/A";
                }

                // The enumerator is created after all rows are filled, so the rows it reads
                // already carry their Sample CN State.
                _rowEnum = _rows.GetEnumerator();
            }
        }

        private static string GetBarcode(RowVM current, IValueRetriever<string> barcodeRetriever)
        {
            string barcode;
            if (!barcodeRetriever.TryGetValue(current, out barcode))
            {
                throw new InvalidOperationException(
                        "Unable to retreive barcode value for current row")
                              {
                                      Data =
                                      {
                                              { "Row", current }
                                      }
                              };
            }

            return barcode;
        }
    }
}
