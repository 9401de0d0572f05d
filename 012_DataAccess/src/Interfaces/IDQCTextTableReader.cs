namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads the dish QC results, keyed by cel_files.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IDQCTextTableReader : ITextTableReader
    {
    }
}
