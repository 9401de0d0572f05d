/*
 * A re-enumerable view of points with X and Y multiplied by fixed factors. Each enumeration starts
 * a new scaling enumerator, so the source is read again on each pass.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class ScaledPointsSource : Enumerable<GraphPoint>
{
    private readonly IEnumerable<GraphPoint> _points;
    private readonly double                  _xScaleFactor;
    private readonly double                  _yScaleFactor;

    public ScaledPointsSource(IEnumerable<GraphPoint> points, double xScaleFactor, double yScaleFactor)
    {
        _points = points;
        _xScaleFactor = xScaleFactor;
        _yScaleFactor = yScaleFactor;
    }

    public override IEnumerator<GraphPoint> GetEnumerator()
    {
        return new GraphPointScalingEnumerator(_points.GetEnumerator(), _xScaleFactor, _yScaleFactor);
    }
}
