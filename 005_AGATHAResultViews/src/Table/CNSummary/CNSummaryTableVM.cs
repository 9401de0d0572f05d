/*
 * Configures the copy-number summary table for the shared table base. It sets the ID column and
 * table key, gets the reader from the analysis result and builds one default view. That view keeps
 * every column visible, sorts ascending by CN_Region and follows a fixed column order. Count
 * columns and the plate inlier column get highlight converters. The user color row actions are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AGATHA_ResultViews.Table.CellBackgroundConverter;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.CNSummary
{
	public class CNSummaryTableVM : TableVM
	{
		public CNSummaryTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService)
			: base(analysisResult, dialogService, configurationService)
		{
		}

		/// <summary>
		/// Display name of the ID column; IDColumnKey below is the key matched against column data.
		/// </summary>
		protected override string IDColumnName => "CN Region";

		protected override string IDColumnKey => "CN_Region";


		protected override ITableReader GetTableReader()
		{
			return this.AnalysisResult.GetCNSummaryTableReader();
		}

		protected override string TableKey => "Viewer.CNSummaryTable";

		protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
		{
			var defaultView = new TableViewSettingVM("Default View", true);
			var columnSettings = new List<ColumnSetting>();

			foreach (var column in this.AllColumns)
			{
				// The key is compared ignoring case, so only the region column is sorted by
				// default.
				var sortDirection = column.ColumnKey.Equals("cn_region", StringComparison.OrdinalIgnoreCase)
					? ColumnSortDirection.Ascending
					: ColumnSortDirection.None;

				// Every column starts visible, at its default width, with the Or filter mode.
				var columnSetting = new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex, column.DefaultWidth, true, sortDirection, ColumnFilterMode.Or);
				columnSettings.Add(columnSetting);
			}

			defaultView.ColumnSettings.AddRange(GetDefaultOrder(columnSettings));
			yield return defaultView;
		}

		public override CellBackgroundConverter.CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
		{
			// The count columns highlight empty values as floats; the inlier column uses pass/fail
			// colouring; others use the base converter.
			if (CNSummaryTableVM.IsNumberOfColumn(column))
				return new EmptyValueHighlightConverter(column.GetFloatValueRetriever());

			else if (column.ColumnKey == "Plate inlier status")
				return new PassFailHighlightConverter(column.GetStringValueRetriever());
			
			return base.GetCellBackgroundConverter(column);
		}

		private static bool IsNumberOfColumn(ColumnVM column)
		{
			return (column.ColumnKey == "Number of NoCall") ||
					(column.ColumnKey == "Number of NoCall_0or1") || (column.ColumnKey == "Number of NoCall_1or2") || (column.ColumnKey == "Number of NoCall_2or3") ||
					(column.ColumnKey == "Number of NoCall_3or4") || (column.ColumnKey == "Number of NoCall_4or5") || (column.ColumnKey == "Number of NoCall_5or6") ||
					(column.ColumnKey == "Number of CN 0"       ) || (column.ColumnKey == "Number of CN 1"       ) || (column.ColumnKey == "Number of CN 2"       ) ||
					(column.ColumnKey == "Number of CN 3"       ) || (column.ColumnKey == "Number of CN 4"       ) || (column.ColumnKey == "Number of CN 5"       ) ||
					(column.ColumnKey == "Number of CN 6"       );
		}

		/// <summary>
		/// Sets each setting's ColumnOrderIndex to its position in the fixed list. Keys not in the
		/// list get 16, the list length, so they follow in their incoming order because OrderBy is
		/// stable. Example: "Plate inlier status" gets 1.
		/// </summary>
		private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns)
		{
			var columnOrder = new List<string>
			{
				"CN_Region",
				"Plate inlier status",
				"Number of CN 0",
				"Number of CN 1",
				"Number of CN 2",
				"Number of CN 3",
				"Number of CN 4",
				"Number of CN 5",
				"Number of CN 6",
				"Number of NoCall",
				"Number of NoCall_0or1",
				"Number of NoCall_1or2",
				"Number of NoCall_2or3",
				"Number of NoCall_3or4",
				"Number of NoCall_4or5",
				"Number of NoCall_5or6",
			};

			foreach (var col in columns)
			{
				var orderIndex = columnOrder.IndexOf(col.ColumnKey);
				if (orderIndex < 0)
					orderIndex = columnOrder.Count;

				col.ColumnOrderIndex = orderIndex;
			}

			return columns.OrderBy(c => c.ColumnOrderIndex);
		}

		protected override IEnumerable<TableRowAction> GetRowActions()
		{
			// Actions are removed by exact, case-sensitive match on their text.
			return base.GetRowActions().Where(a => !a.ActionString.Equals("Set User Color") && !a.ActionString.Equals("Remove User Color"));
		}

		public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
		{
			if (row == null || action == null || this.Collection == null)
				return;

			// Any sub-action is discarded; the base receives null in its place.
			base.ExecuteTableRowAction(row, action, null);
		}
	}
}
