namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads per-sample QC results (e.g. QC\Geno-qcResults.txt), keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IQCResultTextTableReader : ITextTableReader
    {
    }
}
