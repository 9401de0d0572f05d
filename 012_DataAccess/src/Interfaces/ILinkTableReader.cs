namespace DataAccess.Interfaces
{
    /// <summary>
    /// Links the rows of one table to the rows of another through a column whose values are the
    /// other table's row IDs (e.g. samples to their plate by plate barcode).
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReaderEx" />
    public interface ILinkTableReader : ITableReaderEx
    {
        /// <summary>
        /// Both readers are read from their current position.
        /// </summary>
        void Initialize(ITableReader reader, string linkColumnName, ITableReader linkedReader);
    }
}
