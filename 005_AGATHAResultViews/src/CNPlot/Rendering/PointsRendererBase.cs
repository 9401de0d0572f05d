/*
 * Template for point renderers. A subclass supplies a new shape renderer per call and a way to
 * output its result. The base draws every point's shape in sequence order, then the selection
 * marks.
 */
using System.Collections.Generic;
using System.Windows;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public abstract class PointsRendererBase : IPointsRenderer
{
    protected Rect Viewport;
    protected IRenderingAdapter RenderingAdapter;
        
    protected abstract IShapeRenderer CreateShapeRenderer();
    protected abstract void OutputRenderingTo(IShapeRenderer renderer, IRenderingAdapter renderingAdapter);

    public void Render(IEnumerable<PointRenderModel> points)
    {
        var shapeRenderer = CreateShapeRenderer();
        RenderPoints(points, shapeRenderer);
        OutputRenderingTo(shapeRenderer, RenderingAdapter);
    }

    private static void RenderPoints(IEnumerable<PointRenderModel> points, IShapeRenderer shapesRenderer)
    {
        // Only the locations of selected points are kept, in the order they are met.
        var selected = new List<System.Drawing.Point>();
        foreach (var point in points)
        {
            shapesRenderer.DrawShape(point.Bounds, point.Color, point.BorderColor, point.Shape);
            if (point.IsSelected)
            {
                selected.Add(point.Location);
            }
        }

        // Selection marks are drawn in a second pass so that no later shape covers them.
        foreach (var location in selected)
        {
            shapesRenderer.DrawSelection(location);
        }
    }
}
