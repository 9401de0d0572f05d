namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads copy-number region calls (e.g. CNData\AxiomCN.cnregioncalls.txt), keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ICNCallsTextTableReader : ITextTableReader
    {
    }
}
