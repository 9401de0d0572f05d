/*
 * View model for the LOH segments grid. When the base table asks for a reader, it passes the IDs
 * of the rows selected in the sample table to the injected reader. If fewer samples loaded than
 * were requested, it warns the user. It also supplies the default view (seven visible columns in a
 * fixed order, plus preset filters), widths for the all-columns view, and the row actions minus
 * the user colour ones.
 */
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Table.CNDiscoveryLohSegments
{
    public class CNDiscoveryLohSegmentsTableVM : TableVM
    {
        private readonly ITableVM _sampleTableVM;
        /// <summary>
        /// Injected once and reinitialized on every GetTableReader call.
        /// </summary>
        private readonly ICNDiscoveryLohSegmentsTableReader _reader;

        public CNDiscoveryLohSegmentsTableVM(ITableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, ICNDiscoveryLohSegmentsTableReader reader)
            : base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            _reader = reader;
        }

        protected override string IDColumnName => "Row Index";
        protected override string IDColumnKey => "Id";
        protected override string TableKey => "Viewer.LOHSegmentsTable";

        protected override ITableReader GetTableReader()
        {
            // The reader loads samples in this selection order.
            List<string> ids = _sampleTableVM.Collection.SelectedRows.Select(row => row.ID).ToList();
            
            ICNDiscoveryLohSegmentsTableReader reader = _reader;

            reader.Initialize(AnalysisResult, ids);

            // A mismatch means a requested sample had no segment table. For example, three
            // selected samples with one missing give 2 against 3 and show the message. The reader
            // is returned either way, holding whatever did load.
            if (reader.LoadedSamplesCount != ids.Count)
                ShowMessageOnFailedSamples(reader, ids);

            return reader;
        }

        /// <summary>
        /// The base shows one generic message and does not use either argument.
        /// </summary>
        protected virtual void ShowMessageOnFailedSamples(ICNDiscoveryLohSegmentsTableReader reader, IReadOnlyList<string> sampleNamesForLoad)
        {
            DialogService.ShowMessage("Data for some of the requested samples is not available and was not loaded.", null, DialogButtons.Ok, false);
        }

        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// "Sample Filename" gets 250. "Start Position", "Stop Position" and "Size" get 65. Any
        /// other key keeps the width passed in.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            if ("Sample Filename".Equals(columnKey))
            {
                return 250;
            }

            if ("Start Position".Equals(columnKey) || "Stop Position".Equals(columnKey) || "Size".Equals(columnKey))
            {
                return 65;
            }

            return defaultWidth;
        }

        /// <summary>
        /// Yields a single "Default View". Every column gets a setting, but only the seven listed
        /// keys are visible. No column is sorted and filters combine with Or. GetDefaultOrder then
        /// arranges the settings by desiredColumnOrder.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            TableViewSettingVM defaultTableSetting = new TableViewSettingVM("Default View", true);

            List<ColumnSetting> columnSettings = new List<ColumnSetting>();
            foreach (ColumnVM columnVM in AllColumns)
            {
                bool isInView = false;
                ColumnSortDirection sortDirection = ColumnSortDirection.None;

                switch (columnVM.ColumnKey)
                {
                    case "Sample Filename":
                    case "Chromosome":
                    case "Start Position":
                    case "Stop Position":
                    case "Size":
                    case "Marker Count":
                    case "LOH":
                        isInView = true;
                        break;
                }

                columnSettings.Add(new ColumnSetting(columnVM.ColumnKey, columnVM.ColumnOrderIndex, DesiredWidth(columnVM), isInView, sortDirection, ColumnFilterMode.Or));
            }

            List<string> desiredColumnOrder = new List<string>
            {
                "Sample Filename",
                "Chromosome",
                "Start Position",
                "Stop Position",
                "Size",
                "Marker Count",
                "LOH"
            };

            defaultTableSetting.ColumnSettings.AddRange(GetDefaultOrder(columnSettings, desiredColumnOrder));
            // The preset filters keep segments with more than 25 markers and LOH equal to "1". LOH
            // is compared as a string.
            defaultTableSetting.FilterSettings.Add(new FilterSetting("Marker Count", "number", ">", "25", null)); // DEFAULT MARKER COUNT
            defaultTableSetting.FilterSettings.Add(new FilterSetting("LOH", "string", "Equals", "1", null)); // DEFAULT LOH STATE
            
            yield return defaultTableSetting;
        }

        /// <summary>
        /// After the base settings, it adds entries for the four custom-width columns so the
        /// all-columns view uses the DesiredWidth values.
        /// </summary>
        protected override void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
        {
            base.UpdateAllColumnTableViewSettings(allColumnTableSetting);

            ColumnVM sampleFilenameColumn = AllColumns.FirstOrDefault(column => "Sample Filename".Equals(column.ColumnKey));
            ColumnVM startPosColumn = AllColumns.FirstOrDefault(column => "Start Position".Equals(column.ColumnKey));
            ColumnVM stopPosColumn = AllColumns.FirstOrDefault(column => "Stop Position".Equals(column.ColumnKey));
            ColumnVM sizeColumn = AllColumns.FirstOrDefault(column => "Size".Equals(column.ColumnKey));

            allColumnTableSetting.ColumnSettings.AddRange(new[]
            {
                new ColumnSetting(sampleFilenameColumn){ColumnWidth = DesiredWidth(sampleFilenameColumn)},
                new ColumnSetting(startPosColumn){ColumnWidth = DesiredWidth(startPosColumn)},
                new ColumnSetting(stopPosColumn){ColumnWidth = DesiredWidth(stopPosColumn)},
                new ColumnSetting(sizeColumn){ColumnWidth = DesiredWidth(sizeColumn)},
            });
        }

        /// <summary>
        /// Passes through each base action except those whose ActionString is exactly "Set User
        /// Color" or "Remove User Color".
        /// </summary>
        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            foreach (TableRowAction action in base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color")))
            {
                yield return action;
            }
        }
    }
}
