using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.Model
{
    /// <summary>
    /// Ticks of the value (vertical) scale: one per value inside the range, placed at its distance
    /// from the range minimum and labelled with the given format.
    /// </summary>
    public class NumericTicksSource : Enumerable<Tick>, ITicksSource
    {
        private readonly IEnumerable<double> _values;
        private readonly Func<double, string> _formatLabel;

        public NumericTicksSource(GraphRange valuesRange, IEnumerable<double> values, Func<double, string> formatLabel)
        {
            ValuesRange = valuesRange;
            _values = values ?? Enumerable.Empty<double>();
            _formatLabel = formatLabel;
        }

        public GraphRange ValuesRange { get; }

        public override IEnumerator<Tick> GetEnumerator()
        {
            return _values
                .Where(value => value >= ValuesRange.Min && value <= ValuesRange.Max)
                .Select(value => new Tick(value - ValuesRange.Min, _formatLabel(value)))
                .GetEnumerator();
        }
    }
}
