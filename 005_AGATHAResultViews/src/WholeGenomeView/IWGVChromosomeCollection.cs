using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView {
    /// <summary>
    /// Chromosome view models laid end to end on one whole genome x-axis.
    /// </summary>
    public interface IWGVChromosomeCollection {
        WGVChromosomeVM[] AllChromosomes { get; }
        
        /// <summary>
        /// Matched to the chromosomes and byte range that exists in this view.
        /// This corresponds to all probe position on the x-axis.
        /// </summary>
        GenomicLocation WGVFullLocation { get; }
        void Reload();
        /// <summary>
        /// chrKey is the numeric key, the same one that TranslateWGVPositionToChrPosition returns.
        /// </summary>
        WGVChromosomeVM GetChromosome(int chrKey);
        WGVChromosomeVM GetChromosome(string chrShortname);
        /// <summary>
        /// Looks up by full chromosome name, while the string overload above uses the short name.
        /// </summary>
        WGVChromosomeVM GetChromosomeByChrName(string chrName);
        /// <summary>
        /// Turns a position within one chromosome into a whole genome x-axis position.
        /// </summary>
        long TranslatePosition(long position, int chrKey);
        long TranslatePosition(long position, string chrShortname);
        GenomicLocation TranslatePosition(long start, long stop, int chrKey);
        GenomicLocation TranslatePosition(long start, long stop, string chrShortname);
        /// <summary>
        /// Inverse of TranslatePosition, and returns false when the position falls on no
        /// chromosome.
        /// </summary>
        bool TranslateWGVPositionToChrPosition(long wgvPosition, out int chrKey, out long chrPosition);
        
    }
}
