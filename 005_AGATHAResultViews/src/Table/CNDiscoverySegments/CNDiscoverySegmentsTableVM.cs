/*
 * Shows copy number segments for the rows selected in a sample table. GetTableReader turns each
 * selected row into a sample ID plus its computed_sex value, initializes the injected segment
 * reader with them, and shows a message when fewer samples load than were selected. The default
 * view shows eight core columns in a set order with set widths. The row actions replace the user
 * color actions with a genome database lookup built from the row's chromosome and positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.CNDiscoverySegments
{
    public class CNDiscoverySegmentsTableVM : TableVM
    {
        /// <summary>
        /// Source of the selected samples and their computed sex, read each time GetTableReader
        /// runs.
        /// </summary>
        private readonly ITableVM _sampleTableVM;
        private readonly ILibraryService _libraryService;
        /// <summary>
        /// The injected reader is reused and re-initialized by each GetTableReader call.
        /// </summary>
        private readonly ICNDiscoverySegmentsTableReader _reader;

        public CNDiscoverySegmentsTableVM(
            ITableVM sampleTableVM, 
            IAnalysisResult analysisResult, 
            IDialogService dialogService, 
            IConfigurationService configurationService, 
            ILibraryService libraryService,
            ICNDiscoverySegmentsTableReader reader) 
            : base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            _libraryService = libraryService;
            _reader = reader;
        }

        /// <summary>
        /// Rows are identified by the sequential Id values the reader assigns, not by any sample
        /// value.
        /// </summary>
        protected override string IDColumnName => "Row Index";
        protected override string IDColumnKey => "Id";
        protected override string TableKey => "Viewer.CNSegmentsTable";

        protected override ITableReader GetTableReader()
        {
            // This is base info needed to load cnv files for the app.
            var samplesForLoad = new List<Tuple<string, string>>();

            // When the sample table has no computed_sex column, every sex stays null and the
            // reader then expects copy number 2 everywhere.
            IValueRetriever<string> computedSexRetriever = _sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals("computed_sex"))?.GetStringValueRetriever();

            foreach (RowVM selectedRow in _sampleTableVM.Collection.SelectedRows)
            {
                RowVM correctRow = _sampleTableVM.Collection.SelectedRows.First(s => s.ID == selectedRow.ID);
                string computedSex = null;

                if (computedSexRetriever != null)
                {
                    computedSexRetriever.TryGetValue(correctRow, out computedSex);
                }

                // Each pair is (sample ID, computed sex or null), which the reader reads as name
                // and gender.
                samplesForLoad.Add(new Tuple<string, string>(selectedRow.ID, computedSex));
            }

            if (samplesForLoad.Count != _sampleTableVM.Collection.SelectedRows.Count)
            {
                // This should never happen but just in case, throw an exception so that we fix it when it does.
                throw new InvalidOperationException("Samples appear to be missing from the CNV data file.");
            }

            var selectedSamples = _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList();

            ICNDiscoverySegmentsTableReader cnSegmentReader = _reader;
            // The same selected IDs both name the samples to load and filter the reader's rows.
            cnSegmentReader.Initialize(AnalysisResult, selectedSamples, samplesForLoad, _libraryService);

            // The reader skips a selected sample that has no segment data. For example, 3 selected
            // and 2 loaded shows the message, and the table still opens with the 2 loaded samples.
            if (cnSegmentReader.LoadedSamplesCount != selectedSamples.Count)
            {
                ShowMessageOnFailedSamples(cnSegmentReader, selectedSamples);
            }

            return cnSegmentReader;
        }

        protected virtual void ShowMessageOnFailedSamples(ICNDiscoverySegmentsTableReader reader, IReadOnlyList<string> sampleNamesForLoad)
        {
            const string message = "Data for some of the requested samples is not available and was not loaded.";

            // The base shows one generic message with an OK button.
            DialogService.ShowMessage(message, null, DialogButtons.Okay, false);
        }

        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// Sample Filename gets 250, Start Position, Stop Position and Size get 65, and any other
        /// key keeps its default width.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            if ("Sample Filename".Equals(columnKey))
            {
                return 250;
            }
            else if ("Start Position".Equals(columnKey) || "Stop Position".Equals(columnKey) || "Size".Equals(columnKey))
            {
                return 65;
            }

            return defaultWidth;
        }

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var defaultView = new TableViewSettingVM("Default View", true);
            var unorderedSettings = new List<ColumnSetting>();

            // Only the eight listed keys are visible. Other columns, such as MedianLog2Ratio or
            // any extra subclass columns, start hidden, and no column is sorted.
            foreach (ColumnVM column in AllColumns)
            {
                bool isVisible = false;
                var sortDirection = ColumnSortDirection.None;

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
                        isVisible = true;
                        break;
                }

                unorderedSettings.Add(new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column), isVisible, sortDirection, ColumnFilterMode.Or));
            }

            var columnOrder = new List<string>
            {
                "Sample Filename",
                "Chromosome",
                "Region",
                "Start Position",
                "Stop Position",
                "Size",
                "Marker Count",
                "State"
            };

            // GetDefaultOrder receives the settings together with the preferred key order of the
            // visible columns.
            defaultView.ColumnSettings.AddRange(GetDefaultOrder(unorderedSettings, columnOrder));

            yield return defaultView;
        }

        /// <summary>
        /// After the base settings, adds width settings for the four columns that DesiredWidth
        /// sizes specially, so the all-columns setting carries those widths too.
        /// </summary>
        protected override void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
        {
            base.UpdateAllColumnTableViewSettings(allColumnTableSetting);

            ColumnVM sampleFilename = AllColumns.FirstOrDefault(column => "Sample Filename".Equals(column.ColumnKey));
            ColumnVM startPosition = AllColumns.FirstOrDefault(column => "Start Position".Equals(column.ColumnKey));
            ColumnVM stopPosition = AllColumns.FirstOrDefault(column => "Stop Position".Equals(column.ColumnKey));
            ColumnVM size = AllColumns.FirstOrDefault(column => "Size".Equals(column.ColumnKey));

            allColumnTableSetting.ColumnSettings.AddRange(new[]
            {
                new ColumnSetting(sampleFilename) { ColumnWidth = DesiredWidth(sampleFilename) },
                new ColumnSetting(startPosition) { ColumnWidth = DesiredWidth(startPosition) },
                new ColumnSetting(stopPosition) { ColumnWidth = DesiredWidth(stopPosition) },
                new ColumnSetting(size) { ColumnWidth = DesiredWidth(size) }
            });
        }

        /// <summary>
        /// Handles the genome database action here and passes every other action to the base
        /// without its sub action.
        /// </summary>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row is null || action is null || Collection is null)
                return;

            if (action.ActionString == "Navigate to Genome DB")
            {
                    // This only works with the original CNV file. We need to use the Chromosome, start position and stop position.
                IValueRetriever<string> getChromosome = AllColumns?.FirstOrDefault(c => c.ColumnKey.Equals("Chromosome", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();
                IValueRetriever<string> getStartPosition = AllColumns?.FirstOrDefault(c => c.ColumnKey.Equals("Start Position", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();
                IValueRetriever<string> getStopPosition = AllColumns?.FirstOrDefault(c => c.ColumnKey.Equals("Stop Position", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();

                // Nothing happens unless all three columns exist. A value that cannot be read is
                // sent as an empty string.
                if (getChromosome != null && getStartPosition != null && getStopPosition != null)
                {
                    getChromosome.TryGetValue(row, out string chrom);
                    getStartPosition.TryGetValue(row, out string startPos);
                    getStopPosition.TryGetValue(row, out string stopPos);

                    // Chromosome, start and stop are URI-escaped into the query, and the address
                    // is opened through the shell so the system's default handler for web
                    // addresses shows it.
                    Process.Start(new ProcessStartInfo(
                        $"https://genome-database.example/order/genome-database/searchResults?searchMode=keyword&productTypeSelect=cnv" +
                        $"&targetTypeSelect=cnv_all&species=Homo+sapiens&otherSpecies=&chromosome={Uri.EscapeDataString(chrom ?? string.Empty)}" +
                        $"&chromStart={Uri.EscapeDataString(startPos ?? string.Empty)}&chromStop={Uri.EscapeDataString(stopPos ?? string.Empty)}") { UseShellExecute = true });
                }
            }
            else
            {
                base.ExecuteTableRowAction(row, action, null);
            }
        }

        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // The user color actions are dropped by exact action string. The added action's string
            // must match the string that ExecuteTableRowAction checks.
            foreach (TableRowAction rowAction in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
                yield return rowAction;

            yield return new HyperLinkTableRowAction("Navigate to Genome DB", null);
        }
    }
}
