namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data
{
    /// <summary>
    /// One cytoband row of a JalbeLix genomic annotation file: chromosome name (e.g. "chr1"),
    /// start and stop on the chromosome, band id (e.g. "p36.33") and Giemsa stain (e.g. "gneg").
    /// </summary>
    public class NAGACytoband
    {
        public NAGACytoband(string chrName, long start, long stop, string cytobandId, string gieStain)
        {
            ChrName = chrName;
            Start = start;
            Stop = stop;
            CytobandId = cytobandId;
            GieStain = gieStain;
        }

        public string ChrName { get; }

        public long Start { get; }

        public long Stop { get; }

        public string CytobandId { get; }

        public string GieStain { get; }
    }
}
