using DataAccess.Interfaces;

namespace DataAccess.SQLite
{
    /// <summary>
    /// Reads the named columns of a table of a genome annotation database, keyed by idColumn.
    /// </summary>
    public class NAGAAnnotationTableReader : SQLiteTableReader, INAGAAnnotationTableReader
    {
        public new void Initialize(string databaseFilePath, string tableName, string idColumn, string[] columns)
        {
            base.Initialize(databaseFilePath, idColumn, tableName, columns);
        }
    }
}
