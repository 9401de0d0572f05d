using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// Shape picker of the mega region CN plot: a CN state column (CN_State, Sample_CN_State) gets
    /// the CN state shapes, any other column the usual shapes.
    /// </summary>
    public class MegaRegionCNPlotShapePickerVM : ShapePickerVM
    {
        public MegaRegionCNPlotShapePickerVM(ITableVM table) : base(table, "None")
        {
        }

        protected override ShapeManagerVM CreateShapeManager(ColumnVM column)
        {
            if (column != null && (column.ColumnKey == "CN_State" || column.ColumnKey == "Sample_CN_State"))
            {
                return new CNStateShapeManagerVM(CreateGroupManager(column));
            }

            return base.CreateShapeManager(column);
        }
    }
}
