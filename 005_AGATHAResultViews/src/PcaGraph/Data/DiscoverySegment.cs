/*
 * Extends the segment record with a Region string and adds no behaviour.
 */
namespace AGATHA_ResultViews.PcaGraph.Data
{
    public class DiscoverySegment : DiscoveryLohSegment
    {
        public string Region { get; set; }
    }
}
