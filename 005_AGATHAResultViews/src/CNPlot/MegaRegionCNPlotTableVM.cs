/*
 * Supplies the CN plot's result table by building a MegaRegionCNPlotTableReader from the stored
 * sample table and CN region list. The rest are fixed keys and default settings for the base
 * TableVM.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Represents a view model for the MegaRegionCNPlot result table.
    /// </summary>
    public class MegaRegionCNPlotTableVM : TableVM
    {
        private readonly TableVM _sampleTableVM;
        private readonly IReadOnlyList<string> _cnRegionsList;

        public MegaRegionCNPlotTableVM(TableVM sampleTableVM, IList<string> cnRegionList,
            IAnalysisResult analysisResult, 
            IDialogService dialogService, 
            IConfigurationService configurationService) : 
                base(analysisResult, dialogService, configurationService)
        {
            _sampleTableVM = sampleTableVM;
            // A null region list becomes an empty one. Since the reader keeps only rows whose
            // region matches some key, an empty list leaves the table with no rows.
            _cnRegionsList = new ReadOnlyCollection<string>(cnRegionList ?? new List<string>());
        }

        protected override string IDColumnName => "Row Index";

        protected override string IDColumnKey => "Id";

        protected override string TableKey => "Viewer.MegaRegionCNPlotTable";

        protected override ITableReader GetTableReader()
        {
            return new MegaRegionCNPlotTableReader(_analysisResult, _sampleTableVM, _cnRegionsList);
        }
        
        private static double DesiredWidth(ColumnVM column)
        {
            return DesiredWidth(column.ColumnKey, column.DefaultWidth);
        }

        /// <summary>
        /// "cel_files" gets 250, "CN_Region" gets 150, and every other key keeps its default width.
        /// </summary>
        private static double DesiredWidth(string columnKey, double defaultWidth)
        {
            if ("cel_files".Equals(columnKey))
            {
                return 250;
            }
            else if ("CN_Region".Equals(columnKey))
            {
                return 150;
            }
            else
            {
                return defaultWidth;
            }
        }

        /// <summary>
        /// Return the default view settings for the data grid.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            // The sequence holds exactly one element, and that element is null.
            yield return null;
        }
    }
    
}
