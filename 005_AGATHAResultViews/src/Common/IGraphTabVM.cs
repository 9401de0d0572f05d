/*
 * Read-side contract for a graph tab: its kind, source table, X and Y columns, shape and color
 * pickers, axis ranges, tab name and refresh counter.
 */
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common
{
    public interface IGraphTabVM
    {
        GraphType GraphType { get; set; }
        TableVM Table { get; }
        ColumnVM ColumnX { get; }
        ColumnVM ColumnY { get; }
        ShapePickerVM ShapePicker { get; }
        ColorPickerVM ColorPicker { get; }
        bool IsDefault { get; }
        GraphRange RangeX { get; }
        GraphRange RangeY { get; }
        string TabName { get; set; }
        int RefreshFlag { get; }
    }
}
