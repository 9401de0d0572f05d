/*
 * The table view model lists CN segment rows. Its reader is limited to the selected sample rows
 * while syncing is on. It supplies a default view with four leading columns and wider cel_files
 * and CN_Region columns. Initialization reads the genome version from the annotation database.
 * Only for hg38 does it load segment coordinates from the array package's model file into a
 * dictionary keyed by segment ID. A loaded dictionary enables a row action that opens a web genome
 * search for the row's segment coordinates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_Resources;
using AGATHA_ResultViews.PcaGraph.Data;
using Zensaro.Data.Hdf5;
using System.IO;

namespace AGATHA_ResultViews.Table
{
    public class CNSegmentsTableVM : TableVM
    {
        private readonly TableVM _sampleTableVM;
        private readonly ILibraryService _libraryService;

        /// <summary>
        /// The tab's IsSyncing setter overwrites this value. GetTableReader reads it on each
        /// reload.
        /// </summary>
        public bool SynchronizeWithSelectedSamples { get; set; } = true;
        /// <summary>
        /// The dictionary stays null until OnInitialize loads hg38 segments. The navigation action
        /// is offered and resolved only from it.
        /// </summary>
        private SortedDictionary<string, PcaGraph.Data.ISegment> _segmentsInfo;

        public CNSegmentsTableVM(TableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService)
            : base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            _libraryService = libraryService;
        }

        protected override string IDColumnName => "Row Index";
        protected override string IDColumnKey => "Id";
        protected override string TableKey => "Viewer.CNSegmentsTable";

        /// <summary>
        /// The result is null when no reader is loaded or the loaded reader is not a CN segments
        /// reader.
        /// </summary>
        public IReadOnlyList<string> SelectedSamples => (LoadedTableReader as CNSegmentsTableReader)?.IdKeys;

        protected override ITableReader GetTableReader()
        {
            List<string> selectedSamples = null;
            if (SynchronizeWithSelectedSamples)
            {
                // Only while syncing are the IDs of the selected sample rows passed to the reader.
                // Otherwise the reader gets null.
                selectedSamples = _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList();
            }
            return new CNSegmentsTableReader(_analysisResult, selectedSamples);
        }

        private static readonly string[] DefaultColumns = new[]
        {
            "Id", // Row Number
            "cel_files", // cel_files
            "CN_Region",
            "CN_State",
        };

        private static double DesiredWidth(ColumnVM column) => DesiredWidth(column.ColumnKey, column.DefaultWidth);

        /// <summary>
        /// Keys are compared case-sensitively. cel_files gets 300, CN_Region gets 150, and every
        /// other column keeps the width it was given.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            if ("cel_files".Equals(columnKey))
            {
                return 300.0;
            }
            if ("CN_Region".Equals(columnKey))
            {
                return 150.0;
            }

            return defaultWidth;
        }

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var defaultView = new TableViewSettingVM("Default View", isDefaultView: true);

            // Only columns listed in DefaultColumns are kept. Id is hidden, cel_files is sorted
            // ascending, the rest are unsorted, and every column uses the Or filter mode.
            var columnSettings = AllColumns.Where(column => Array.IndexOf(DefaultColumns, column.ColumnKey) >= 0)
                .Select(column => new ColumnSetting(
                    columnKey: column.ColumnKey,
                    columnOrderIndex: column.ColumnOrderIndex,
                    columnWidth: DesiredWidth(column),
                    isVisible: !column.ColumnKey.Equals("Id", StringComparison.OrdinalIgnoreCase),
                    sortDirection: column.ColumnKey.Equals("cel_files", StringComparison.OrdinalIgnoreCase) ? ColumnSortDirection.Ascending : ColumnSortDirection.None,
                    filterMode: ColumnFilterMode.Or));

            var leadingColumns = new List<string>
            {
                "Id",
                "cel_files",
                "CN_Region",
                "CN_State",
            };

            defaultView.ColumnSettings.AddRange(GetDefaultOrder(columnSettings, leadingColumns));

            yield return defaultView;
        }

        protected override void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
        {
            // After the base settings, the setting gets explicit widths for the cel_files and
            // CN_Region columns.
            base.UpdateAllColumnTableViewSettings(allColumnTableSetting);

            var celColumn = AllColumns.FirstOrDefault(column => "cel_files".Equals(column.ColumnKey));
            var cnRegionColumn = AllColumns.FirstOrDefault(column => "CN_Region".Equals(column.ColumnKey));
            allColumnTableSetting.ColumnSettings.AddRange(new[]
            {
                new ColumnSetting(celColumn) { ColumnWidth = DesiredWidth(celColumn) },
                new ColumnSetting(cnRegionColumn) { ColumnWidth = DesiredWidth(cnRegionColumn) },
            });
        }

        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // The user color actions are removed. The navigation action is added only when segment
            // data has been loaded.
            foreach (var action in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
            {
                yield return action;
            }
            if (_segmentsInfo != null && _segmentsInfo.Count > 0)
                yield return new HyperLinkTableRowAction("Navigate to Genome DB");
        }

        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null || Collection == null)
            {
                return;
            }
            var actionString = action.ActionString;
            if (actionString == "Navigate to Genome DB")
            {
                // The row's region name is read through the CN_Region column's string retriever.
                // It must be a key in _segmentsInfo.
                var retriever = AllColumns.First(c => c.ColumnKey.Equals("CN_Region")).GetStringValueRetriever() as IValueRetriever<string>;
                string cnRegion;
                retriever.TryGetValue(row, out cnRegion);
                if (!retriever.TryGetValue(row, out cnRegion) || !_segmentsInfo.ContainsKey(cnRegion))
                {
                    DialogService.ShowMessage($"Information for segment \"{cnRegion}\" does not exist.");
                    return;
                }
                // The segment's chromosome, start and end fill the query of the genome search that
                // is opened.
                var segment = _segmentsInfo[cnRegion];
                Process.Start(new ProcessStartInfo(
                    $"https://www.thermofisher.com/order/genome-database/searchResults?searchMode=keyword&productTypeSelect=cnv&targetTypeSelect=cnv_all&species=Homo+sapiens&otherSpecies=&chromosome={segment.Chr}&chromStart={segment.Start}&chromStop={segment.End}"));
            }
            else
                base.ExecuteTableRowAction(row, action, null);
        }

        protected override void OnInitialize(bool showInitializeProgress)
        {
            base.OnInitialize(showInitializeProgress);
            // The genome version is looked up only while it is unset. If the annotation file is
            // missing, it stays null and no segments load.
            if (GenomeVersion == null) GetGenomeVersion();
            if (GenomeVersion != "hg38") return;
            using (var segmentReader = new Hdf5SegmentCopyNumberReader())
            {
                // The path is the package folder plus the package name and ".cn_models". For
                // example, package P gives "P.cn_models" in P's folder.
                var filepath = Path.Combine(_libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName), $"{_analysisResult.ArrayTypePackageName}.cn_models");
                segmentReader.Open(filepath);
                var table = segmentReader.ReadDataTableToSimpleTable("AxiomCNLibraryData", "VCFannotations");
                var segments = new SortedDictionary<string, ISegment>();
                // Column positions are found by name, so the order of columns in the stored table
                // does not matter.
                var iD = table.Columns.IndexOf("ID");
                var cHROM = table.Columns.IndexOf("CHROM");
                var pOS = table.Columns.IndexOf("POS");
                var iNFO = table.Columns.IndexOf("INFO");
                foreach (object[] row in table.Rows)
                {
                    var id = ((string)row[iD]).Trim();
                    var chrom = (string)row[cHROM];
                    var pos = Convert.ToInt32(row[pOS]);
                    // INFO is split on ';' and the first entry containing END is taken. For
                    // example, "SVTYPE=DEL;END=2000" gives END=2000, so the end is 2000. Rows
                    // without such an entry are skipped.
                    var info = ((string)row[iNFO]).Split(';').FirstOrDefault(inf => inf.Contains("END"));
                    if (info != null)
                    {
                        var eq = info.IndexOf("=", StringComparison.Ordinal);
                        var end = Convert.ToInt32(info.Substring(eq + 1));
                        // SortedDictionary.Add throws on a repeated ID, so IDs must be unique.
                        segments.Add(id, new Segment { Chr = chrom, Start = pos, End = end });
                    }
                }
                // The field is assigned only after every row has been read, so an exception
                // partway through leaves the previous value in place.
                _segmentsInfo = segments;
            }
        }

        /// <summary>
        /// The genome version is read from the information table's genome-version entry over a
        /// read-only connection. A non-string result leaves GenomeVersion unchanged.
        /// </summary>
        private void GetGenomeVersion()
        {
            var filepath = _libraryService.GetAnnotationFile(_analysisResult);
            if (filepath == null || !File.Exists(filepath)) return;
            using (var dbConnection = new System.Data.SQLite.SQLiteConnection($"Data Source={filepath}; Read Only=true;", true))
            {
                dbConnection.Open();
                using (var dbcmd = dbConnection.CreateCommand())
                {
                    dbcmd.CommandText = "select value from information where key = \"genome-version\"";
                    if (dbcmd.ExecuteScalar() is string str) GenomeVersion = str;
                }
            }
        }
    }
}
