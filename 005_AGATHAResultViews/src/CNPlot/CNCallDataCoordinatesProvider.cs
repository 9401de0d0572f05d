/*
 * Places a CNCallsData point on a plot. X is the integer position looked up for the point's
 * barcode in the supplied dictionary, and Y is the point's Ratio.
 */
using System.Collections.Generic;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNCallDataCoordinatesProvider : IGraphPointCoordinatesProvider
    {
        private readonly Dictionary<string, int> _xValueLookup;

        public CNCallDataCoordinatesProvider(Dictionary<string, int> xValueLookup)
        {
            _xValueLookup = xValueLookup;
        }

        public double GetXValue(object data)
        {
            var callsData = (CNCallsData)data;
            string barcode = callsData.Barcode;
            // The dictionary indexer throws KeyNotFoundException when the barcode has no entry, so
            // every plotted barcode must be in the lookup.
            return _xValueLookup[barcode];
        }

        public double GetYValue(object data)
        {
            var callsData = (CNCallsData) data;
            return callsData.Ratio;
        }
    }
}
