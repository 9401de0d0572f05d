/*
 * Declares an enumerable set of ticks carrying a range of values.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.Model
{
    public interface ITicksSource : IEnumerable<Tick>
    {
        GraphRange ValuesRange { get; }
    }
}
