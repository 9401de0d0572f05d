namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a comma-separated table keyed by its first column.
    /// </summary>
    public interface ICSVTableReader : ITextTableReader
    {
    }
}
