/*
 * Track view model that only carries a text string. It draws no bitmap, reports no labels and has
 * no numeric data, so GetMinAndMax returns false with NaN bounds.
 */
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVInfoTrackVM : WGVTrackVM
    {
        public string Info { get; }

        /// <summary>
        /// The base gets the fixed name "Info" and null for every other argument.
        /// </summary>
        public WGVInfoTrackVM(string info) : base("Info", null, null, null, null)
        {
            Info = info;
        }

        public override WGVTrackType TrackType => WGVTrackType.Info;

        public override void ClearCache()
        {

        }

        public override BitmapSource GetBitmapSource(int width, int height,
            WholeGenomeView.Lib.GenomicLocation location, AGATHA_ResultViews.Graph.GraphRange rangeY,
            double xScale, double yScale, out WGVTrackItemLabelList labels)
        {
            labels = null;
            return null;
        }

        public override bool GetMinAndMax(out double min, out double max)
        {
            min = double.NaN;
            max = double.NaN;
            return false;
        }
    }
}
