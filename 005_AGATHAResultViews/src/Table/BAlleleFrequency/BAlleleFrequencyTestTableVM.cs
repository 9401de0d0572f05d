/*
 * Sets up a table of batch allele consistency test results. Rows come from the QC BAC_test.txt
 * stream of the analysis result and are keyed by probeset_id. Saved table settings are turned off,
 * so the table takes its columns from the default view built here. That view shows every column in
 * its own order index, each widened enough to fit its header text.
 */
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.Table.BAlleleFrequency
{
    public class BAlleleFrequencyTestTableVM : TableVM
    {
        public BAlleleFrequencyTestTableVM(
            IAnalysisResult analysisResult,
            IDialogService dialogService,
            IConfigurationService configurationService,
            ILibraryService libraryService) : base(analysisResult, dialogService, configurationService)
        {

        }

        protected override string TableKey => "Viewer.BAlleleFrequencyTestTable";
        protected override string IDColumnName => "probeset_id";
        protected override string IDColumnKey => "probeset_id";

        protected override ITableReader GetTableReader()
        {
            IBAlleleFrequencyTestTextTableReader reader = Bootstrapper.Resolve<IBAlleleFrequencyTestTextTableReader>();

            reader.AllColumns = true;
            reader.Initialize(AnalysisResult.GetStreamByName("QC\\BAC_test.txt", FileMode.Open, FileAccess.Read));

            return reader;
        }

        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// Measures the column key as one line in the cell typeface and font size at 96 DPI and
        /// adds 10 for padding, then keeps the larger of that and the default. For example, a key
        /// measuring 84 with a default of 60 gives 94, while a key measuring 30 keeps 60.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            const int DefaultMaxHeaderLength = 60;
            var dpi = new DpiScale(96, 96);
            var widthFit = new FormattedText(columnKey, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TableConstants.CellTypeFace, TableConstants.CellFontSize, Brushes.Black, dpi.PixelsPerDip)
            {
                MaxTextHeight = DefaultMaxHeaderLength,
                MaxLineCount = 1,
                Trimming = TextTrimming.None
            };

            return System.Math.Max(defaultWidth, widthFit.Width + 10);
        }

        protected override bool UseSavedTableSettings()
        {
            return false;
        }

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var defaultView = new TableViewSettingVM("Default View", true);

            // Every column is visible, unsorted and filtered in Or mode, and only the width is
            // computed per column.
            defaultView.ColumnSettings.AddRange(AllColumns.Select(column => new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column), true, ColumnSortDirection.None, ColumnFilterMode.Or)));

            yield return defaultView;
        }
    }
}
