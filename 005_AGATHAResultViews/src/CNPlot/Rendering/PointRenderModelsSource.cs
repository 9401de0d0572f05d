/*
 * A re-enumerable sequence of point render models. Each enumeration wraps a fresh enumerator over
 * the source points in the converter, passing along the point size.
 */
using System.Collections.Generic;
using System.Windows;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class PointRenderModelsSource : Enumerable<PointRenderModel>
{
    private readonly IEnumerable<GraphPoint> _pointsSource;
    private readonly Rect                    _graphArea;
    private readonly double                  _pointSize;

    public PointRenderModelsSource(IEnumerable<GraphPoint> pointsSource, Rect graphArea, double pointSize)
    {
        _pointsSource = pointsSource;
        _graphArea = graphArea;
        _pointSize = pointSize;
    }

    public override IEnumerator<PointRenderModel> GetEnumerator()
    {
        return new GraphPointToRenderModelConverter(_pointsSource.GetEnumerator(), _pointSize);
    }
}
