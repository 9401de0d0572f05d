namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads a table keyed by probeset_id; rows with an empty value are left out.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IProbesetIdTextTableReader : ITextTableReader
    {
    }
}
