/*
 * Declares an enumerable set of graph points exposing an X range and a Y range.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.CNPlot.Rendering;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.Model
{
    public interface IGraphPointsSource : IEnumerable<GraphPoint>
    {
        GraphRange RangeX { get; }
        GraphRange RangeY { get; }
    }
}
