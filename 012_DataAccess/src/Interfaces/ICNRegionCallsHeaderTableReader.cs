namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the header lines and columns of a copy-number region calls file, keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNRegionCallsHeaderTableReader : ITextTableReader
    {
    }
}
