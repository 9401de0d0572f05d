/*
 * Holds a barcode with its median log2 ratio value.
 */
#nullable disable

namespace AGATHA_ResultViews.CNPlot
{
    public struct CopyNumber
    {
        public string Barcode { get; set; }
        public double Log2RatioMedian { get; set; }
    }
}
