using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// Colour picker of the mega region CN plot: a CN state column (CN_State, Sample_CN_State)
    /// gets the CN state colours, any other column the usual colouring.
    /// </summary>
    public class MegaRegionCNPlotColorPickerVM : ColorPickerVM
    {
        public MegaRegionCNPlotColorPickerVM(ITableVM table) : base(table, "None")
        {
        }

        protected override ColorManagerVM CreateColorManager(ColumnVM column)
        {
            if (column.ColumnKey == "CN_State" || column.ColumnKey == "Sample_CN_State")
            {
                return new CNStateColorManagerVM(CreateGroupManager(column), column.GetStringValueRetriever());
            }

            return base.CreateColorManager(column);
        }
    }
}
