/*
 * A table view model for the mega-region CN plot that keeps the sample table and a fixed list of
 * CN regions. Its reader is resolved from the Bootstrapper and initialised with these values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// Class that stores data for particular table.
    /// </summary>
    public class MegaRegionCNPlotTableVM : TableVM
    {
        private readonly ITableVM _sampleTableVM;
        private readonly IReadOnlyList<string> _cnRegionsList;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MegaRegionCNPlotTableVM(
                ITableVM sampleTableVM,
                IList<string> cnRegionList,
                IAnalysisResult analysisResult,
                IDialogService dialogService,
                IConfigurationService configurationService)
                : base(
                        analysisResult,
                        dialogService,
                        configurationService)

        {
            _sampleTableVM = sampleTableVM;
            // A null region list becomes an empty read-only list, so the reader receives a
            // non-null list and keeps no rows.
            _cnRegionsList = new ReadOnlyCollection<string>(cnRegionList ?? new List<string>());
        }

        protected override string IDColumnName
        {
            get { return "Row Index"; }
        }

        protected override string IDColumnKey
        {
            get { return "Id"; }
        }

        protected override string TableKey { get { return "Viewer.MegaRegionCNPlotTable"; } }

        /// <summary>
        /// A new reader is resolved and initialised on each call, with the current analysis result,
        /// the sample table and the region list.
        /// </summary>
        protected override ITableReader GetTableReader()
        {
            var result = Bootstrapper.Resolve<IMegaRegionCNPlotTableReader>();
            result.Initialize(AnalysisResult, _sampleTableVM, _cnRegionsList);

            return result;
        }

        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// Sample filename columns get 250 and CN_Region gets 150; every other key keeps its
        /// default width.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            if ("cel_files".Equals(columnKey)) return 250.0;
            if ("CN_Region".Equals(columnKey)) return 150.0;
            return defaultWidth;
        }

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            // Yields a single null element instead of an empty sequence.
            yield return null;
        }
    }
}
