/*
 * Configures the generic table view model for the CN region QC table. It names the identifying
 * column, supplies the reader from the analysis result, gives the key under which settings are
 * stored, and builds the one default view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AGATHA_ResultViews.Table.Column;

using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.CNRegionQC
{
	/// <summary>
	/// Table of the CN region QC file (CNData\*.cnregions.qc.txt), one row per CN region.
	/// </summary>
	public class CNRegionQCTableVM : TableVM
	{
		public CNRegionQCTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService)
			: base(analysisResult, dialogService, configurationService)
		{
		}

		protected override string IDColumnName => "CN Region";

		protected override string IDColumnKey => "CN_Region";

		protected override ITableReader GetTableReader()
		{
			return this.AnalysisResult.GetCNRegionQCTableReader();
		}

		protected override string TableKey => SettingKeys.CNRegionQCTableKey;

		protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
		{
			// Only the column whose key equals cn_region, ignoring case, is sorted, so the ID key
			// CN_Region matches. Every other column gets no sort direction, and every column uses
			// Or filtering with its own order index and default width.
			var defaultView = new TableViewSettingVM("Default View", true);

			// Every column is shown in file order, sorted by region.
			defaultView.ColumnSettings.AddRange(this.AllColumns.Select(column => new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, column.DefaultWidth, true,
				column.ColumnKey.Equals("cn_region", StringComparison.OrdinalIgnoreCase) ? ColumnSortDirection.Ascending : ColumnSortDirection.None,
				ColumnFilterMode.Or)));
			// The method is an iterator, so this view is built only when the sequence is
			// enumerated.
			yield return defaultView;
		}
	}
}
