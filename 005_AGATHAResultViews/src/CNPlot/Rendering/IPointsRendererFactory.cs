/*
 * Declares a factory making a points renderer for a viewport and rendering adapter.
 */
using System.Windows;

namespace AGATHA_ResultViews.CNPlot.Rendering
{
    public interface IPointsRendererFactory
    {
        IPointsRenderer Create(
            Rect viewport,
            IRenderingAdapter renderingAdapter);
    }
}
