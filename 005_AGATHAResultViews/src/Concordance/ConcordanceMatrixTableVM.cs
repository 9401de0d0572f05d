/*
 * Wraps a concordance matrix reader in the shared table view model. Rows are identified by a
 * "Sample" ID column, and the table is stored under the "Viewer.ConcordanceMatrix" key. The one
 * default view it offers shows each column of AllColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// The concordance matrix: one row and one column per compared sample.
    /// </summary>
    internal class ConcordanceMatrixTableVM : BaseTableVM
    {
        public ConcordanceMatrixTableVM(ITableReader concordanceMatrixReader, IAnalysisResult analysisResult,
            IDialogService dialogService, IConfigurationService configurationService, ConcordanceSettings concordanceSettings)
            : base(concordanceMatrixReader, analysisResult, dialogService, configurationService, concordanceSettings)
        {
        }

        protected override string IDColumnName => "Sample";

        protected override string TableKey => "Viewer.ConcordanceMatrix";

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            TableViewSettingVM tableViewSetting = new TableViewSettingVM("Default View", true);
            // Builds one setting per column. Each keeps the column's own order index and its
            // DesiredWidth, with no sort direction and the Or filter mode.
            tableViewSetting.ColumnSettings.AddRange(AllColumns.Select(column => new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, DesiredWidth(column), true, ColumnSortDirection.None, ColumnFilterMode.Or)));
            // The method is an iterator, so this single view is only built when the sequence is
            // enumerated.
            yield return tableViewSetting;
        }
    }
}
