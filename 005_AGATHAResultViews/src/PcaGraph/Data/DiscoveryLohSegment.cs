/*
 * Holds one segment record: chromosome, size, state, start and stop positions, marker count and a
 * median log2 ratio.
 */
namespace AGATHA_ResultViews.PcaGraph.Data
{
    public class DiscoveryLohSegment
    {
        public string Chr { get; set; }
        public int Size { get; set; }
        public int State { get; set; }
        public int StartPosition { get; set; }
        public int StopPosition { get; set; }
        public int MarkerCount { get; set; }
        public float Log2ratioMedian { get; set; }
    }
}
