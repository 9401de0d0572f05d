namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the copy-number discovery report (CNData\AxiomHMM.report.txt), keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNDiscoveryTableReader : ITextTableReader
    {
    }
}
