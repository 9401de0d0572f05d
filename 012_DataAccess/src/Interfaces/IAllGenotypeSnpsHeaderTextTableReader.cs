namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the probeset index of the all-genotypes file (All_genotypes_by_snps.CHP.index.txt), keyed by probesetid.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IAllGenotypeSnpsHeaderTextTableReader : ITextTableReader
    {
    }
}
