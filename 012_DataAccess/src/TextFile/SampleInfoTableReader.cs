/*
 * Reads a sample info table keyed by cel_files and keeps only two plate columns; CreateColumn
 * returns null for every other header.
 */
namespace DataAccess.TextFile
{
    public class SampleInfoTableReader : TextTableReader
    {
        public SampleInfoTableReader()
        {
            IDColumnName = "cel_files";
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            // Exact, case-sensitive match on both names.
            if (name == "zensaro-plate-barcode" || name == "zensaro-plate-peg-wellposition")
                return base.CreateColumn(name, columnIndex, textColumnIndex);

            return null;
        }
    }
}
