/*
 * Builds bitmap point renderers for a plot. Each is wrapped in a caching renderer whose callback
 * passes the points being drawn back to the plot through SetPointsRendered before they are drawn.
 */
using System.Collections.Generic;
using System.Windows;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class CNPlotPointsRendererFactory : IPointsRendererFactory
{
    private readonly CNPlot _plot;

    public CNPlotPointsRendererFactory(CNPlot plot)
    {
        _plot = plot;
    }

    public IPointsRenderer Create(Rect viewport, IRenderingAdapter renderingAdapter)
    {
        return new CachingPointsRenderer(new BitmapPointsRenderer(viewport, renderingAdapter), UpdatePointsCache);
    }

    private void UpdatePointsCache(IEnumerable<PointRenderModel> points)
    {
        _plot.SetPointsRendered(points);
    }
}
