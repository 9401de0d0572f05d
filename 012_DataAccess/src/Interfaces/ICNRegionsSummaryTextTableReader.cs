namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the copy-number region summary (e.g. CNData\AxiomCN.cnregions.summary.txt), keyed by CN_Region.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNRegionsSummaryTextTableReader : ITextTableReader
    {
    }
}
