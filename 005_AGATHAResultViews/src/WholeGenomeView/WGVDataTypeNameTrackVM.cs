/*
 * Track that stands for a data type only by its display name: it caches nothing, makes no bitmap
 * and reports no value range.
 */
namespace AGATHA_ResultViews.WholeGenomeView {
	public class WGVDataTypeNameTrackVM : WGVTrackVM {
		public WGVDataTypeNameTrackVM(WGVDataTypeVM dataType) : base(dataType.DisplayName, null, dataType, null, null) { }

		public override WGVTrackType TrackType => WGVTrackType.DataTypeName;

		public override void ClearCache() { }

		public override System.Windows.Media.Imaging.BitmapSource GetBitmapSource(int width, int height, Lib.GenomicLocation location, Graph.GraphRange rangeY, double xScale, double yScale, out WGVTrackItemLabelList labels) {
			labels = null;
			return null;
		}

		/// <summary>
		/// Returning false with NaN bounds tells callers this track has no data range.
		/// </summary>
		public override bool GetMinAndMax(out double min, out double max) {
			min = double.NaN;
			max = double.NaN;
			return false;
		}
	}
}
