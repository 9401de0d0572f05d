using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data {
    /// <summary>
    /// Reads a JalbeLix genomic annotation file for bands and pseudoautosomal regions.
    /// </summary>
    public interface INAGAFileReader {
        string FileName { get; }
        string FilePath { get; }
        
        /// <summary>
        /// Returns read-only lists, so callers must copy before changing them.
        /// </summary>
        IReadOnlyList<string> GetAllTableNames();
        IReadOnlyList<NAGACytoband> GetCytobands();
        IReadOnlyList<NAGAPAR> GetPARs();
    }
}
