namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the sample header table (AxiomAnalysisSuiteData\cel_headers.txt), keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICellHeaderTextTableReader : ITextTableReader
    {
    }
}
