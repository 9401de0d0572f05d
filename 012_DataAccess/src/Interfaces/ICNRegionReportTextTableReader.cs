namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the copy-number region report, keyed by the CN region.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNRegionReportTextTableReader : ITextTableReader
    {
    }
}
