/*
 * Declares providers a graph queries with each point's data object for fill and border colour, X
 * and Y values, shape and, internally only, selection state.
 */
using System.Windows.Media;
using AGATHA_ResultViews.ShapeManager;

namespace AGATHA_ResultViews.CNPlot
{
    public interface IGraphPointColorProvider
    {
        Color GetColor(object data);
        Color GetBorderColor(object data);
    }

    public interface IGraphPointCoordinatesProvider
    {
        double GetXValue(object data);

        double GetYValue(object data);
    }

    public interface IGraphPointShapeProvider
    {
        GraphShape GetShape(object data);
    }

    internal interface IGraphPointSelectionProvider
    {
        bool IsSelected(object data);
    }
}
