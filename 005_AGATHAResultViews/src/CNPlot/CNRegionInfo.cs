/*
 * Describes a copy-number region. The constructor sets only the region name and fills chromosome,
 * start and stop with the fixed values "1", 1 and 1.
 */
using AGATHA_ResultViews.Annotations;

namespace AGATHA_ResultViews.CNPlot
{
    internal struct CNRegionInfo
    {
        public CNRegionInfo(string cnRegion) : this()
        {
            CNRegion = cnRegion;
            Chromosome = "1";
            Start = 1;
            Stop = 1;
        }

        public string Chromosome { get; set; }

        public int Start { get; set; }

        public int Stop { get; set; }

        [UsedImplicitly]
        public string CNRegion { get; set; }

        [UsedImplicitly]
        public string Flank { get; set; }

        [UsedImplicitly]
        public string Category { get; set; }
    }
}
