namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads per-probeset performance metrics (Ps.performance.txt), keyed by probeset_id.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ISNPPerformanceTextTableReader : ITextTableReader
    {
    }
}
