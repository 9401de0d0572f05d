using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the probeset index of the all-genotypes file, keyed by probesetid.
    /// </summary>
    public class AllGenotypeSnpsHeaderTextTableReader : TextTableReader, IAllGenotypeSnpsHeaderTextTableReader
    {
        public AllGenotypeSnpsHeaderTextTableReader()
        {
            IDColumnName = "probesetid";
        }
    }
}
