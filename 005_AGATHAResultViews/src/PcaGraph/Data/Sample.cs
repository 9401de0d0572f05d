/*
 * Plain data holders. A marker has chromosome, position, probeset ID and index. A chromosome has
 * index and display text. Each sample type pairs a name with a read-only list of its matching
 * segment type.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    class Marker : IMarker
    {
        public string Chr { get; set; }
        public int Position { get; set; }
        public string ProbesetId { get; set; }
        public int Index { get; set; }
    }

    class Chromosome : IChromosome
    {
        public int Index { get; set; }
        public string Chr { get; set; }
        public string Display { get; set; }
    }

    class Sample : ISample
    {
        public string SampleName { get; set; }
        public string SampeDataSetName { get; set; }
        /// <summary>
        /// Consumers cannot add through the IReadOnlyList, but the setter can replace the whole
        /// list.
        /// </summary>
        public IReadOnlyList<ISegment> Segments { get; set; }
    }

    public class DiscoverySample
    {
        public string SampleName { get; set; }
        public IReadOnlyList<DiscoverySegment> Segments { get; set; }
    }

    public class DiscoveryLohSample
    {
        public string SampleName { get; set; }
        public IReadOnlyList<DiscoveryLohSegment> Segments { get; set; }
    }
}
