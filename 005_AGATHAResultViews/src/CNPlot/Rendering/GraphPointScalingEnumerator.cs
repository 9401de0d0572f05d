/*
 * Multiplies each point's X and Y by fixed factors and keeps its colours, shape, tag and
 * selection. For example, factors 2 and 0.5 turn (10, 40) into (20, 20).
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.CNPlot.Rendering;

internal class GraphPointScalingEnumerator : TranslateEnumerator<GraphPoint>
{
    private readonly double _xScaleFactor;
    private readonly double _yScaleFactor;

    public GraphPointScalingEnumerator(IEnumerator<GraphPoint> points, double xScaleFactor, double yScaleFactor) : base(points)
    {
        _xScaleFactor = xScaleFactor;
        _yScaleFactor = yScaleFactor;
    }

    protected override GraphPoint TranslateCurrent(GraphPoint current)
    {
        return new GraphPoint(current)
        {
            X = current.X * _xScaleFactor,
            Y = current.Y * _yScaleFactor,
        };
    }
}
