/*
 * Paints one frame of the plot through a rendering adapter in a fixed layer order. The background
 * covers the whole control, the points fill the graph area, the scale lines and labels follow, and
 * the border goes around the graph area last. Each call gets a fresh points renderer from the
 * factory. The border geometry comes from a builder that reads the same control info.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class CNPlotRenderer
{
    private readonly IControlInfo             _controlInfo;
    private readonly IPointsRendererFactory   _pointsRendererFactory;
    private readonly BorderRenderModelBuilder _borderBuilder;

    public CNPlotRenderer(IControlInfo controlInfo, IPointsRendererFactory pointsRendererFactory)
    {
        _controlInfo = controlInfo;
        _pointsRendererFactory = pointsRendererFactory;
        _borderBuilder = new BorderRenderModelBuilder(controlInfo);
    }

    public void Render(IRenderingAdapter renderingAdapter, ScaleRenderModel scaleRenderModel, IEnumerable<PointRenderModel> points)
    {
        // Each step draws over the previous ones, so scales and the border stay on top of points
        // near the edges.
        RenderBackground(renderingAdapter);
        RenderPoints(renderingAdapter, points, scaleRenderModel.GraphArea);
        RenderScales(renderingAdapter, scaleRenderModel);
        RenderBorder(renderingAdapter, scaleRenderModel.GraphArea);
    }

    private void RenderBackground(IRenderingAdapter renderingAdapter)
    {
        renderingAdapter.FillRectangle(_controlInfo.Background, _controlInfo.Viewport);
    }

    private void RenderPoints(IRenderingAdapter renderingAdapter, IEnumerable<PointRenderModel> points, Rect graphArea)
    {
        // The graph area is truncated to whole pixels so the bitmap size matches it. For example,
        // (10.7, 5.2, 300.9, 200.4) becomes (10, 5, 300, 200).
        var pixelAlignedRect = new Rect(
            (int)graphArea.Left,
            (int)graphArea.Top,
            (int)graphArea.Width,
            (int)graphArea.Height);
            
        var pointsRenderer = _pointsRendererFactory.Create(pixelAlignedRect, renderingAdapter);
        pointsRenderer.Render(points);
    }

    private static void RenderScales(IRenderingAdapter adapter, ScaleRenderModel renderModel)
    {
        foreach (var lineModel in renderModel.Lines)
        {
            adapter.DrawLine(lineModel.Pen, lineModel.Start, lineModel.End);
        }

        foreach (var textModel in renderModel.Labels)
        {
            adapter.RenderText(textModel.Orientation, textModel.Origin, textModel.Text);
        }
    }

    private void RenderBorder(IRenderingAdapter adapter, Rect borderRect)
    {
        // The border is drawn around the graph area, not around the whole control.
        var borderModel = _borderBuilder.Build(borderRect);
        adapter.RenderBorder(borderModel.Brush, borderModel.Inner, borderModel.Outer);
    }
}
