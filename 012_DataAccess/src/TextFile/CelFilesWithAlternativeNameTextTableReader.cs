using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Keys on cel_files, with "Sample Filename" also accepted as the key column name.
    /// </summary>
    public class CelFilesWithAlternativeNameTextTableReader : TextTableReader, ICelFilesWithAlternativeNameTextTableReader
    {
        public CelFilesWithAlternativeNameTextTableReader()
        {
            IDColumnName = "cel_files";
            idColumnAlternativeName = new string[] { "Sample Filename" };
        }
    }
}
