using System.Data.SQLite;
using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.SQLite
{
    /// <summary>
    /// Reads a key/value table (key, value) of a SQLite file, such as the Information table of an
    /// annotation file; the rows are keyed by key.
    /// </summary>
    public class InformationTableReader : SQLiteTableReader, IInformationTableReader
    {
        public void Initialize(string databaseFilePath, string tableName)
        {
            Initialize(databaseFilePath, AnnotationConstants.ANNOTATION_INFO_KEY, tableName, null);
        }

        /// <summary>
        /// Returns null when the key is not in the table.
        /// </summary>
        public string GetValue(string key)
        {
            using (SQLiteCommand command = _connection.CreateCommand())
            {
                command.CommandText = string.Format("select {0} from {1} where {2} = @key", AnnotationConstants.ANNOTATION_INFO_VALUE, _tableName, AnnotationConstants.ANNOTATION_INFO_KEY);
                command.Parameters.AddWithValue("@key", key);
                return command.ExecuteScalar() as string;
            }
        }
    }
}
