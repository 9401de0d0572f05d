using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using Zensaro.Data.Hdf5;
using System.Linq;

namespace AGATHA_ResultViews.Table.CNSegments
{
    /// <summary>
    /// A ViewModel for CN_Segments Table
    /// </summary>
    public class CNSegmentsTableVM : TableVM
    {
        /// <summary>
        /// The default columns
        /// </summary>
        private static readonly string[] DefaultColumns = { "Id", "cel_files", "CN_Region", "CN_State" };

        /// <summary>
        /// The sample table vm
        /// </summary>
        private readonly ITableVM _sampleTableVM;

        /// <summary>
        /// The library service
        /// </summary>
        private readonly ILibraryService _libraryService;

        /// <summary>
        /// The segments information
        /// </summary>
        private SortedDictionary<string, ISegment> _segmentsInfo;

        /// <summary>
        /// Gets or sets a value indicating whether to synchronize with the selected samples in sample table.
        /// </summary>
        /// <value>
        /// <c>true</c> if [synchronize with selected samples]; otherwise, <c>false</c>.
        /// </value>
        public bool SynchronizeWithSelectedSamples { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CNSegmentsTableVM"/> class.
        /// </summary>
        /// <param name="sampleTableVM">The sample table vm.</param>
        /// <param name="analysisResult">The analysis result.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="configurationService">The configuration service.</param>
        /// <param name="libraryService">The library service.</param>
        public CNSegmentsTableVM(ITableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService)
            : base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            _libraryService = libraryService;
        }

        /// <summary>
        /// Gets the ID column name.
        /// </summary>
        /// <value>
        /// The ID column name.
        /// </value>
        protected override string IDColumnName => "Row Index";

        /// <summary>
        /// Gets the ID column key.
        /// </summary>
        /// <value>
        /// The ID column key.
        /// </value>
        protected override string IDColumnKey => "Id";

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        protected override string TableKey => "Viewer.CNSegmentsTable";

        /// <summary>
        /// Gets the selected samples.
        /// </summary>
        /// <value>
        /// The selected samples.
        /// </value>
        public IList<string> SelectedSamples
        {
            get
            {
                var tableReader =
                    LoadedTableReader as CNSegmentsTableReader;
                return tableReader?.IdKeys;
            }
        }

        /// <summary>
        /// Gets the table reader.
        /// </summary>
        /// <returns></returns>
        protected override ITableReader GetTableReader()
        {
            // Off means null, which loads every row; on with nothing selected gives an empty list,
            // which loads no rows.
            var selectedSamples = SynchronizeWithSelectedSamples ? _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList() : null;
            // A fresh reader is resolved on each load, so IdKeys always reflects the selection at
            // that load.
            ICNSegmentsTableReader tableReader = Bootstrapper.Resolve<ICNSegmentsTableReader>();
            tableReader.Initialize(AnalysisResult, selectedSamples);
            return tableReader;
        }

        /// <summary>
        /// Desireds the width.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// Desireds the width.
        /// </summary>
        /// <param name="columnKey">The column key.</param>
        /// <param name="defaultWidth">Width of the default.</param>
        /// <returns></returns>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            // The sample filename and region columns get fixed widths, and every other column
            // keeps its default.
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

        /// <summary>
        /// Gets the default view settings.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var defaultDisplay = new TableViewSettingVM("Default View", true);

            var columnSettings = AllColumns
                .Where(
                    column => Array.IndexOf(DefaultColumns, column.ColumnKey) >= 0)
                .Select(column => new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column),
                    !column.ColumnKey.Equals("Id", StringComparison.OrdinalIgnoreCase),
                    column.ColumnKey.Equals("cel_files", StringComparison.OrdinalIgnoreCase)
                        ? ColumnSortDirection.Ascending
                        : ColumnSortDirection.None,
                    ColumnFilterMode.Or));
            defaultDisplay.ColumnSettings.AddRange(
                GetDefaultOrder(columnSettings, new List<string> { "Id", "cel_files", "CN_Region", "CN_State" }));

            yield return defaultDisplay;
        }

        /// <summary>
        /// updates the all column table viewSettings.
        /// </summary>
        /// <param name="allColumnTableSetting">The all column table setting.</param>
        protected override void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
        {
            base.UpdateAllColumnTableViewSettings(allColumnTableSetting);

            var cel_filesColumn = AllColumns.FirstOrDefault(column => "cel_files".Equals(column.ColumnKey));
            var cN_RegionColumn = AllColumns.FirstOrDefault(column => "CN_Region".Equals(column.ColumnKey));

            allColumnTableSetting.ColumnSettings.AddRange(
                new[]
                    {
                        new ColumnSetting(cel_filesColumn) {ColumnWidth = DesiredWidth(cel_filesColumn)},
                        new ColumnSetting(cN_RegionColumn) {ColumnWidth = DesiredWidth(cN_RegionColumn)}
                    });
        }

        /// <summary>
        /// Gets the row actions.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // User-color actions are not offered on this table.
            foreach (var tableRowAction in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
            {
                yield return tableRowAction;
            }

            // The genome link is offered only when segment data was loaded, which needs hg38 and a
            // cn_models file.
            if (_segmentsInfo != null && _segmentsInfo.Count != 0)
            {
                yield return new HyperLinkTableRowAction("Navigate to Genome DB", null);
            }
        }

        /// <summary>
        /// Executes the table row action.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="action">The action.</param>
        /// <param name="subAction">The sub action.</param>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null || Collection == null)
            {
                return;
            }

            if (action.ActionString == "Navigate to Genome DB")
            {
                var regionColumn = AllColumns
                    .First(c => c.ColumnKey.Equals("CN_Region"))
                    .GetStringValueRetriever();

                string region;
                regionColumn.TryGetValue(row, out region);

                // A region that is missing or has no loaded segment gets a message and no browser
                // launch.
                if (!regionColumn.TryGetValue(row, out region) || !_segmentsInfo.ContainsKey(region))
                {
                    DialogService.ShowMessage($"Information for segment \"{region}\" does not exist.");
                    return;
                }

                var segmentInfo = _segmentsInfo[region];
                var url = string.Format("https://genome-database.example/order/genome-database/searchResults?searchMode=keyword&productTypeSelect=cnv&targetTypeSelect=cnv_all&species=Homo+sapiens&otherSpecies=&chromosome={0}&chromStart={1}&chromStop={2}", segmentInfo.Chr, segmentInfo.Start, segmentInfo.End);
                var psi = new ProcessStartInfo(url) { UseShellExecute = true };
                // The URL is opened through the shell's default handler for links.
                Process.Start(psi);
            }
            else
            {
                base.ExecuteTableRowAction(row, action, null);
            }
        }

        /// <summary>
        /// Called when [initialize].
        /// </summary>
        /// <param name="showInitializeProgress">if set to <c>true</c> [show initialize progress].</param>
        protected override void OnInitialize(bool showInitializeProgress)
        {
            base.OnInitialize(showInitializeProgress);

            // The genome version is looked up only once, and it stays null when there is no
            // annotation file or no value for it.
            if (GenomeVersion == null)
            {
                GetGenomeVersion();
            }

            // Segment coordinates are loaded for hg38 only; any other version leaves the link
            // action hidden.
            if (GenomeVersion != "hg38")
            {
                return;
            }

            using (var reader = new Hdf5SegmentCopyNumberReader())
            {
                // The package folder is searched recursively, and the first cn_models file that is
                // found is used.
                var cnModelFile = Directory.GetFiles(_libraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName), "*.cn_models", SearchOption.AllDirectories);
                if (cnModelFile.Length == 0)
                {
                    return;
                }

                reader.Open(cnModelFile[0]);
                var vcfAnnotations = reader.ReadDataTableToSimpleTable("AxiomCNLibraryData", "VCFannotations");
                var genomeSegments = new SortedDictionary<string, ISegment>();
                var idIndex = vcfAnnotations.Columns.IndexOf("ID");
                var chromIndex = vcfAnnotations.Columns.IndexOf("CHROM");
                var posIndex = vcfAnnotations.Columns.IndexOf("POS");
                var infoIndex = vcfAnnotations.Columns.IndexOf("INFO");
                foreach (var row in vcfAnnotations.Rows)
                {
                    var id = ((string)row[idIndex]).Trim();
                    var chrom = (string)row[chromIndex];
                    var pos = Convert.ToInt32(row[posIndex]);
                    // Only the first INFO entry that contains "END" is used; rows without one are
                    // skipped.
                    var info = ((string)row[infoIndex]).Split(';').FirstOrDefault(inf => inf.Contains("END"));
                    if (info != null)
                    {
                        var equalIndex = info.IndexOf("=", StringComparison.Ordinal);
                        // The end coordinate is the text after the first '='; a value that is not
                        // numeric throws.
                        var end = Convert.ToInt32(info.Substring(equalIndex + 1));
                        // Add throws on a duplicate ID, which aborts the load and leaves
                        // _segmentsInfo unset.
                        genomeSegments.Add(id, new Segment { Chr = chrom, Start = pos, End = end });
                    }
                }

                _segmentsInfo = genomeSegments;
            }
        }

        /// <summary>
        /// Gets the genome version.
        /// </summary>
        private void GetGenomeVersion()
        {
            var annotationFile = _libraryService.GetAnnotationFile(AnalysisResult);
            if (annotationFile == null || !File.Exists(annotationFile))
            {
                return;
            }

            // The annotation database is opened read-only.
            using (var sqlcon = new SQLiteConnection($"Data Source={annotationFile}; Read Only=true;", true))
            {
                sqlcon.Open();
                using (var command = sqlcon.CreateCommand())
                {
                    // Only a string value is accepted; any other type leaves GenomeVersion
                    // unchanged.
                    command.CommandText = "select value from information where key = \"genome-version\"";
                    var genomeVersion = command.ExecuteScalar() as string;
                    if (genomeVersion != null)
                    {
                        GenomeVersion = genomeVersion;
                    }
                }
            }
        }
    }
}
