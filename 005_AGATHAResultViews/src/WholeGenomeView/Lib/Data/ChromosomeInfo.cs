namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data
{
    /// <summary>
    /// A chromosome of the data: short name (e.g. "1", "X"), numeric key and the span of its data
    /// on the chromosome.
    /// </summary>
    public class ChromosomeInfo
    {
        public ChromosomeInfo(string shortname, int chrKey, GenomicLocation location)
        {
            Shortname = shortname;
            ChrKey = chrKey;
            Location = location;
        }

        public string Shortname { get; }

        public int ChrKey { get; }

        public GenomicLocation Location { get; }
    }
}
