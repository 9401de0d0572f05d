using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a table keyed by the cel_files column, e.g. cel_headers.txt or a sample sheet.
    /// </summary>
    public class CelFilesTextTableReader : TextTableReader, ICelFilesTextTableReader
    {
        public CelFilesTextTableReader()
        {
            IDColumnName = "cel_files";
        }
    }
}
