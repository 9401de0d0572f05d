using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.Model
{
    /// <summary>
    /// Ticks of the barcode (horizontal) scale: the n-th barcode sits at n, in a range of 0..count+1,
    /// the same places the CN calls of that plate are drawn at.
    /// </summary>
    public class BarcodesTicksSource : Enumerable<Tick>, ITicksSource
    {
        private readonly IEnumerable<string> _barcodes;

        public BarcodesTicksSource(IEnumerable<string> barcodes)
        {
            _barcodes = barcodes ?? Enumerable.Empty<string>();
        }

        public GraphRange ValuesRange => new GraphRange(0, _barcodes.Count() + 1);

        public override IEnumerator<Tick> GetEnumerator()
        {
            return _barcodes.Select((barcode, index) => new Tick(index + 1, barcode)).GetEnumerator();
        }
    }
}
