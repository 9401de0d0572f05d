using System.Windows.Media;

namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// Fixed values of the graphs: the cluster graph's default ranges (log ratio on x, strength on
    /// y) and the whole genome view's segment track layout and chromosome selection brush.
    /// </summary>
    public static class GraphConstants
    {
        public static readonly GraphRange DEFAULT_LOG_RANGE = new GraphRange(-2, 2);
        public static readonly GraphRange DEFAULT_STRENGTH_RANGE = new GraphRange(8, 14);

        /// <summary>
        /// Pixels kept free above and below the segments of a segment track.
        /// </summary>
        public const int WGV_Segment_Track_Top_Margin = 5;
        public const int WGV_Segment_Track_Bottom_Margin = 5;

        /// <summary>
        /// Height in pixels of a segment bar.
        /// </summary>
        public const int WGV_Segment_Height = 6;

        private static Brush _wgvChromosomeSelectionBrush;

        /// <summary>
        /// Made on first use, so the ranges above can be read without loading any brush.
        /// </summary>
        public static Brush WGV_ChromosomeSelectionBrush => _wgvChromosomeSelectionBrush ??= CreateFrozenBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF));

        private static Brush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
