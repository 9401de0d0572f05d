namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data
{
    /// <summary>
    /// One pseudoautosomal region of a JalbeLix genomic annotation file.
    /// </summary>
    public class NAGAPAR
    {
        public NAGAPAR(string chrName, long start, long stop, string name)
        {
            ChrName = chrName;
            Start = start;
            Stop = stop;
            Name = name;
        }

        public string ChrName { get; }

        public long Start { get; }

        public long Stop { get; }

        public string Name { get; }
    }
}
