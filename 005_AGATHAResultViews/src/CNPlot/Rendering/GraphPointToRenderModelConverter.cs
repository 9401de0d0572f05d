/*
 * Converts graph points into render models. It truncates the coordinates to integer pixels and
 * derives a bounding rectangle offset from that pixel by half the point size. Colours, shape and
 * selection are copied across.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AGATHA_ResultViews.CNPlot.Rendering;

internal class GraphPointToRenderModelConverter : ConvertEnumerator<GraphPoint, PointRenderModel>
{
    private readonly double _pointSize;

    public GraphPointToRenderModelConverter(IEnumerator<GraphPoint> source, double pointSize) : base(source)
    {
        _pointSize = pointSize;
    }

    protected override PointRenderModel Convert(GraphPoint current)
    {
        var graphPoint = current;
        var point = CreatePoint(graphPoint);
        var bounds = CalculateBounds(point);

        return new PointRenderModel
        {
            BorderColor = graphPoint.BorderColor,
            Color = graphPoint.Color,
            Shape = graphPoint.Shape,
            Bounds = bounds,
            Tag = current,
            Location = point,
            IsSelected = graphPoint.IsSelected
        };
    }
        
    private static Point CreatePoint(GraphPoint graphPoint)
    {
        return new Point((int)graphPoint.X, (int)graphPoint.Y);
    }
        
    private System.Drawing.Rectangle CalculateBounds(Point location)
    {
        // The top-left corner is the location minus half the point size. Location (50, 30) with
        // point size 8 gives (46, 26), and the width and height are 10.
        var halfSize = _pointSize / 2;

        return new System.Drawing.Rectangle(
            (int)(location.X - halfSize),
            (int)(location.Y - halfSize),
            10,
            10);
    }

}
