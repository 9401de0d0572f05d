namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a table reader to read rows (from the input file stream) that have 
    /// assigned SNPs among the snp samples.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITextTableReader" />
    public interface ISNPIdTextTableReader : ITextTableReader
    {
        /// <summary>
        /// Switches which column is used as the ID column.
        /// </summary>
        void SwithIDColumnName();
    }
}
