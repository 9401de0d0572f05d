/*
 * Per-sample info track: holds text for one sample and names itself after that sample. Like the
 * plain info track, it renders nothing and reports no min or max, returning false with NaN bounds.
 */
using System;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSampleInfoTrackVM : WGVTrackVM
    {
        public string Info { get; }

        /// <summary>
        /// The sample is dereferenced for its name both here and in the body, so a null sample
        /// throws.
        /// </summary>
        public WGVSampleInfoTrackVM(WGVSampleVM sample, string info)
            : base($"{sample.SampleName}: Info", sample, null, null, null)
        {
            // info is a format string in which {0} becomes the sample name. A placeholder index
            // above 0 or an unmatched brace makes String.Format throw a FormatException.
            Info = String.Format(info, sample.SampleName);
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
