/*
 * Defines the view model for the LOH segments table, which lists segments only for the samples
 * currently selected in the sample table. GetTableReader takes that selection each time a reader
 * is built. GetDefaultViewSettings and UpdateAllColumnTableViewSettings derive column visibility,
 * order and widths from the column keys, and GetRowActions trims the inherited row actions. Widths
 * come from the shared DesiredWidth helper, so the default view and the all-columns view agree.
 */
using AGATHA_Library;
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.PcaGraph.Data;

namespace AGATHA_ResultViews.Table
{
    public class CNDiscoveryLohSegmentsTableVM : TableVM
    {

        #region Fields
        /// <summary>
        /// Source of the selection; only its selected rows are read.
        /// </summary>
        private readonly TableVM _sampleTableVM;
        private readonly ILibraryService _libraryService;
        /// <summary>
        /// Gates the genome DB row action, which appears only when this holds at least one entry.
        /// </summary>
        private SortedDictionary<string, ISegment> _segmentsInfo;
        private readonly string _fileName;
        #endregion Fields

        #region Constructors
        public CNDiscoveryLohSegmentsTableVM(TableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService)
            : base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            _libraryService = libraryService;
        }
        #endregion Constructors

        #region Properties
        protected override string IDColumnName { get { return "Row Index"; } }
        protected override string IDColumnKey => "Id";
        protected override string TableKey { get { return "Viewer.LOHSegmentsTable"; } }
        #endregion Properties

        #region Methods
        protected override AGATHA_Library.DataAccess.ITableReader GetTableReader()
        {
            // The selected row IDs are the sample identifiers handed to the reader; an empty
            // selection gives an empty list.
            List<string> selectedSamples = _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList();
            return new CNDiscoveryLohSegmentsTableReader(_analysisResult, selectedSamples);
        }

        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// Fixed widths override the column default for a few keys: "Sample Filename" gets 250,
        /// "Size" gets 65, and any unlisted key such as "Chromosome" keeps the defaultWidth passed
        /// in.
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
                // Every column starts hidden and unsorted, and only the seven keys below become
                // visible. All columns still get a setting, so hidden ones remain in the view.
                bool visible = false;
                ColumnSortDirection sortDirection = ColumnSortDirection.None;
                switch (column.ColumnKey)
                {
                    case "Sample Filename":
                    case "Chromosome":
                    case "Start Position":
                    case "Stop Position":
                    case "Size":
                    case "Marker Count":
                    case "LOH":
                        visible = true;
                        break;
                }
                tempColumnSettings.Add(new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column), visible, sortDirection, ColumnFilterMode.Or));
            }

            // This list fixes the left-to-right order of the visible columns in the default view.
            var orderedColumnNames = new List<string> { "Sample Filename", "Chromosome", "Start Position", "Stop Position", "Size", "Marker Count", "LOH" };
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

            // Settings for these four columns are appended after the base settings and carry the
            // same widths as the default view.
            allColumnTableSetting.ColumnSettings.AddRange(new[]{
                new ColumnSetting(sampleFilenameColumn) { ColumnWidth = DesiredWidth(sampleFilenameColumn) },
                new ColumnSetting(startPositionColumn) { ColumnWidth = DesiredWidth(startPositionColumn) },
                new ColumnSetting(stopPositionColumn) { ColumnWidth = DesiredWidth(stopPositionColumn) },
                new ColumnSetting(sizeColumn) { ColumnWidth = DesiredWidth(sizeColumn) },
            });
        }

        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // The inherited user-color actions are filtered out; every other base action passes
            // through unchanged and in order.
            foreach (TableRowAction action in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
            {
                yield return action;
            }

            // The hyperlink action is yielded last, and only when segment info is present and
            // non-empty.
            if (_segmentsInfo != null && _segmentsInfo.Count != 0)
                yield return new HyperLinkTableRowAction("Navigate to Genome DB", null);
        }

        #endregion Methods
    }
}
