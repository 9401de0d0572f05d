using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.ColorManager;


namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// Common view model for a graph tab drawn from a table.
    /// </summary>
    public interface IGraphTabVM
    {
        GraphType GraphType { get; set; }

        ITableVM Table { get; }
        
        /// <summary>
        /// The table columns plotted on the x and y axes.
        /// </summary>
        ColumnVM ColumnX { get; }

        ColumnVM ColumnY { get; }

        ShapePickerVM ShapePicker { get; }
        ColorPickerVM ColorPicker { get; }

        /// <summary>
        /// used to identify the "default" graph tab
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// The axis ranges currently drawn.
        /// </summary>
        GraphRange RangeX { get; }

        GraphRange RangeY { get; }

        string TabName { get; set; }

        /// <summary>
        /// set in the subclasses after a onRefresh call completes.  Used for binding in the UX to
        /// indicate that the screen has re-rendered.
        /// </summary>
        int RefreshFlag { get; }
    }
}
