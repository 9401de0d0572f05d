namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a table keyed by probeset_id, keeping every row.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IAlternateProbesetIdTextTableReader : ITextTableReader
    {
    }
}
