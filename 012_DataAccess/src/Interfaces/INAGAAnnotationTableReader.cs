namespace DataAccess.Interfaces
{
    /// <summary>
    /// NAGA - Native Analysis Genotype Annonation. 
    /// Database file contains table specified via tableName parameter.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface INAGAAnnotationTableReader : ITableReader
    {
        /// <summary>
        /// Only the listed columns are read, keyed by idColumn.
        /// </summary>
        void Initialize(string databaseFilePath, string tableName, string idColumn, string[] columns);
    }
}
