/*
 * Holds the view model for the CN discovery segments table, nested inside CNDiscoverySegment.
 * Building a reader gathers each selected sample's ID together with its computed gender from the
 * sample table. Both go, with the library service, to CNDiscoverySegmentsTableReader, which uses
 * the gender to decide which segments are copy-neutral. Column visibility, order and widths follow
 * the LOH segments table but add the Region and State columns, and the user-color row actions are
 * removed.
 */
using AGATHA_Library;
using AGATHA_Library.DataAccess.TextFile;
using AGATHA_ResultViews.PcaGraph.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Table
{
    public class CNDiscoverySegment
    {
        /// <summary>
        /// Must be reached through its enclosing class, as
        /// CNDiscoverySegment.CNDiscoverySegmentsTableVM.
        /// </summary>
        public class CNDiscoverySegmentsTableVM : TableVM
        {
            #region Fields
            private readonly TableVM _sampleTableVM;
            private readonly ILibraryService _libraryService;
            private SortedDictionary<string, ISegment> _segmentsInfo;
            #endregion Fields

            #region Constructors
            public CNDiscoverySegmentsTableVM(TableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService)
                : base(analysisResult, dialogService, configurationService)
            {
                _sampleTableVM = sampleTableVM;
                _libraryService = libraryService;
            }
            #endregion Constructors

            #region Properties
            protected override string IDColumnName { get { return "Row Index"; } }
            protected override string IDColumnKey => "Id";
            /// <summary>
            /// Keyed separately from the LOH table's "Viewer.LOHSegmentsTable".
            /// </summary>
            protected override string TableKey { get { return "Viewer.CNSegmentsTable"; } }
            #endregion Properties

            #region Methods
            protected override AGATHA_Library.DataAccess.ITableReader GetTableReader()
            {
                // Each tuple pairs a sample ID with its gender string, which stays null when no
                // gender value is found.
                var sampleAttributes = new List<Tuple<string, string>>(); // Id, gender
                // The gender column is optional: when no column has the key computed_gender, the
                // retriever is null and every sample gets a null gender.
                IValueRetriever<string> genderValueRetriever = _sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals(@"computed_gender"))?.GetStringValueRetriever();
                foreach (RowVM selectedRow in _sampleTableVM.Collection.SelectedRows)
                {
                    // The row is looked up again by ID within the selection, and its gender is
                    // read from that row.
                    RowVM sampleRow = _sampleTableVM.Collection.SelectedRows.First(s => s.ID == selectedRow.ID);
                    string gender = null;
                    if (genderValueRetriever != null)
                    {
                        // The return value is ignored, so whatever the retriever writes to gender
                        // is used as is.
                        genderValueRetriever.TryGetValue(sampleRow, out gender);
                    }
                    sampleAttributes.Add(new Tuple<string, string>(selectedRow.ID, gender));
                }
                // Checks that one attribute tuple was built per selected row; a mismatch throws
                // InvalidOperationException instead of returning a reader.
                if (sampleAttributes.Count != _sampleTableVM.Collection.SelectedRows.Count)
                {
                    throw new InvalidOperationException(@"Samples appear to be missing from the CNV data file.");
                }

                // The reader receives the plain ID list for row filtering and the attribute list
                // for loading segments.
                List<string> selectedSamples = _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList();
                return new CNDiscoverySegmentsTableReader(_analysisResult, selectedSamples, sampleAttributes, _libraryService);

            }

            private static double DesiredWidth(ColumnVM column)
            {
                return DesiredWidth(column.ColumnKey, column.DefaultWidth);
            }

            /// <summary>
            /// Same widths as the LOH table: "Sample Filename" 250, "Start Position", "Stop
            /// Position" and "Size" 65, and anything else its own default.
            /// </summary>
            private static double DesiredWidth(string columnKey, double defaultWidth)
            {
                if ( "Sample Filename".Equals(columnKey) )
                {
                    return 250;
                }
                else if ( "Start Position".Equals(columnKey) || "Stop Position".Equals(columnKey) || "Size".Equals(columnKey))
                {
                    return 65;
                }
                else
                {
                    return defaultWidth;
                }
            }

            protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
            {
                var defaultViewSetting = new TableViewSettingVM("Default View", isDefault: true);
                var tempColumnSettings = new List<ColumnSetting>();
                foreach (ColumnVM column in AllColumns)
                {
                    // Eight keys are shown by default, including Region and State. All other
                    // columns are hidden but still receive a setting.
                    bool visible = false;
                    ColumnSortDirection sortDirection = ColumnSortDirection.None;
                    switch (column.ColumnKey)
                    {
                        case "Sample Filename":
                        case "Chromosome":
                        case "Region":
                        case "Start Position":
                        case "Stop Position":
                        case "Size":
                        case "Marker Count":
                        case "State":
                            visible = true;
                            break;
                    }
                    tempColumnSettings.Add(new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column), visible, sortDirection, ColumnFilterMode.Or));
                }

                // Sets the default left-to-right order of the visible columns, which differs from
                // the column order in the reader's generated stream.
                var orderedColumnNames = new List<string> { "Sample Filename", "Chromosome", "Region", "Start Position", "Stop Position", "Size", "Marker Count", "State" };

                defaultViewSetting.ColumnSettings.AddRange(GetDefaultOrder(tempColumnSettings, orderedColumnNames));

                yield return defaultViewSetting;
            }

            protected override void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
            {
                base.UpdateAllColumnTableViewSettings(allColumnTableSetting);

                ColumnVM sampleFilenameColumn = AllColumns.FirstOrDefault(column => "Sample Filename".Equals(column.ColumnKey));
                ColumnVM startPositionColumn = AllColumns.FirstOrDefault(column => "Start Position".Equals(column.ColumnKey));
                ColumnVM stopPositionColumn = AllColumns.FirstOrDefault(column => "Stop Position".Equals(column.ColumnKey));
                ColumnVM sizeColumn = AllColumns.FirstOrDefault(column => "Size".Equals(column.ColumnKey));

                // Width overrides for the four sized columns are added after whatever the base put
                // in the all-columns view.
                allColumnTableSetting.ColumnSettings.AddRange(new[]{
                    new ColumnSetting(sampleFilenameColumn) { ColumnWidth = DesiredWidth(sampleFilenameColumn) },
                    new ColumnSetting(startPositionColumn) { ColumnWidth = DesiredWidth(startPositionColumn) },
                    new ColumnSetting(stopPositionColumn) { ColumnWidth = DesiredWidth(stopPositionColumn) },
                    new ColumnSetting(sizeColumn) { ColumnWidth = DesiredWidth(sizeColumn) },
                });
            }

            protected override IEnumerable<TableRowAction> GetRowActions()
            {
                // Base actions pass through except the two user-color entries.
                foreach (TableRowAction action in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
                {
                    yield return action;
                }

                // Navigate to Genome DB is offered only when segment info exists and is non-empty.
                if (_segmentsInfo != null && _segmentsInfo.Count != 0)
                    yield return new HyperLinkTableRowAction("Navigate to Genome DB", null);
            }

            #endregion Methods
        }
    }
}
