using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the sample header table (cel_headers.txt), keyed by cel_files.
    /// </summary>
    public class CellHeaderTextTableReader : TextTableReader, ICellHeaderTextTableReader
    {
        public CellHeaderTextTableReader()
        {
            IDColumnName = "cel_files";
        }
    }
}
