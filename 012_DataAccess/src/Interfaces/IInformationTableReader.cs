namespace DataAccess.Interfaces
{
    /// <summary>
    /// Obsolate. Use IAnnotationTableReader.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface IInformationTableReader : ITableReader
    {
        /// <summary>
        /// Reads a key/value table from the named table in the database file.
        /// </summary>
        void Initialize(string databaseFilePath, string tableName);

        /// <summary>
        /// Returns the value stored for the given key.
        /// </summary>
        string GetValue(string key);
    }
}
