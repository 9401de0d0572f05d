/*
 * A track that carries only the sample's name. It passes no data type, colour mode or sort mode to
 * its base, draws no bitmap, has nothing to cache, and reports no value range: GetMinAndMax
 * returns false with NaN bounds.
 */
using System;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSampleNameTrackVM : WGVTrackVM
    {
        public WGVSampleNameTrackVM(WGVSampleVM sample) : base(sample.SampleName, sample, null, null, null) { }

        public override WGVTrackType TrackType => WGVTrackType.SampleName;

        public override void ClearCache() { }

        public override BitmapSource? GetBitmapSource(int width, int height, GenomicLocation location, GraphRange rangeY,
            double xScale, double yScale, out WGVTrackItemLabelList? labels)
        {
            labels = null;
            return null;
        }

        public override bool GetMinAndMax(out double min, out double max)
        {
            min = Double.NaN;
            max = Double.NaN;

            return false;
        }
    }
}
