/*
 * Builds the view model for the copy-number summary table on top of TableVM. It names the region
 * ID column and reads rows through the analysis result's CN summary reader. It supplies a single
 * default view that shows every column, sorts by region and places the region and count columns
 * first. The six count columns get their own background converter, and user-colour actions are
 * removed from the row actions before rows are handed to the base class.
 */
using System.Collections.Generic;
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using System.Linq;
using System;

namespace AGATHA_ResultViews.Table
{
    public class CNSummaryTableVM : TableVM
    {
        public CNSummaryTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService)
            : base(analysisResult, dialogService, configurationService)
        {
        }

        protected override string IDColumnName
        {
            get
            {
                return "CN Region";
            }
        }

        protected override string IDColumnKey
        {
            get
            {
                return "CN_Region";
            }
        }

        protected override ITableReader GetTableReader() => _analysisResult.GetCNSummaryTableReader();

        protected override string TableKey => "Viewer.CNSummaryTable";

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            TableViewSettingVM defaultView = new TableViewSettingVM("Default View", true);

            List<ColumnSetting> columns = new List<ColumnSetting>();
            foreach (ColumnVM c in AllColumns)
            {
                // The key match ignores case, so this catches the ID column key "CN_Region"; every
                // other column starts unsorted.
                ColumnSortDirection dir = c.ColumnKey.Equals("cn_region", StringComparison.OrdinalIgnoreCase) 
                    ? ColumnSortDirection.Ascending 
                    : ColumnSortDirection.NoSort;
                // Every column starts visible, and its order index is overwritten by
                // GetDefaultOrder.
                ColumnSetting cs = new ColumnSetting(c.ColumnKey, c.ColumnOrderIndex, c.DefaultWidth, true, dir, ColumnFilterMode.Or);
                columns.Add(cs);
            }

            defaultView.ColumnSettings.AddRange(GetDefaultOrder(columns));

            yield return defaultView;
        }

        public override CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            // The match is exact and case-sensitive, so only these six count keys get the
            // empty-value converter fed by the column's float values.
            if (IsNumberOfColumn(column))
            {
                return new EmptyValueHighlightConverter(column.GetFloatValueRetriever());
            }

            return base.GetCellBackgroundConverter(column);
        }

        private static bool IsNumberOfColumn(ColumnVM column)
        {
            return column.ColumnKey == "Number of NoCall"
                || column.ColumnKey == "Number of CN 0"
                || column.ColumnKey == "Number of CN 1"
                || column.ColumnKey == "Number of CN 2"
                || column.ColumnKey == "Number of CN 3"
                || column.ColumnKey == "Number of CN 4";
        }

        /// <summary>
        /// Returns a list of column settings in the default order.
        /// </summary>
        private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns)
        {
            // A key's position in this list becomes its order index, so the region column is 0 and
            // "Number of CN 4" is 6.
            List<string> defaultOrder = new List<string>();
            defaultOrder.Add("CN_Region");
            defaultOrder.Add("Number of NoCall");
            defaultOrder.Add("Number of CN 0");
            defaultOrder.Add("Number of CN 1");
            defaultOrder.Add("Number of CN 2");
            defaultOrder.Add("Number of CN 3");
            defaultOrder.Add("Number of CN 4");

            foreach (ColumnSetting cs in columns)
            {
                int index = defaultOrder.IndexOf(cs.ColumnKey);
                // Keys not in the list share index 7, so a column such as "Gene" lands after
                // "Number of CN 4". The stable OrderBy keeps such columns in their incoming order.
                if (index < 0)
                {
                    index = defaultOrder.Count;
                }
                // This changes the settings passed in, not copies of them.
                cs.ColumnOrderIndex = index;
            }

            return columns.OrderBy(c => c.ColumnOrderIndex);
        }

        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // Do not show "Set User Color" and "Remove User Color" actions in the summary as they would also
            // cause all regions that include the selected region to turn that color.
            return base.GetRowActions().Where(action => !action.ActionString.Equals("Set User Color") && !action.ActionString.Equals("Remove User Color"));
        }

        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            // With no row, no action or no loaded collection, the call does nothing.
            if (row == null || action == null || Collection == null)
            {
                return;
            }

            String actionString = action.ActionString;

            // Only the action is passed on; the sub-action is dropped.
            base.ExecuteTableRowAction(row, action, null);
        }
    }
}
