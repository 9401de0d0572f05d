using System.Collections.Generic;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

/// <summary>
/// The points of a source moved from plot values to distances from the graph area's top-left
/// corner (still in value units; y grows downwards).
/// </summary>
public class TranslatedPointsSource : Enumerable<GraphPoint>
{
    private readonly IGraphPointsSource _points;

    public TranslatedPointsSource(IGraphPointsSource points)
    {
        _points = points;
    }

    public override IEnumerator<GraphPoint> GetEnumerator()
    {
        if (_points == null)
        {
            return new List<GraphPoint>().GetEnumerator();
        }

        return new MathToScreenCoordinatesTranslator(_points.GetEnumerator(), _points.RangeX, _points.RangeY);
    }
}
