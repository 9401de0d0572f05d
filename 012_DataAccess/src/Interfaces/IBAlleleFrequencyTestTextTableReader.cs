namespace DataAccess.Interfaces
{
    /// <summary>
    /// Reads BAlleleFrequencyTest table data.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface IBAlleleFrequencyTestTextTableReader : ITextTableReader
    {
        /// <summary>
        /// Chooses whether all columns are read or only a subset.
        /// </summary>
        bool AllColumns { get; set; }
    }
}
