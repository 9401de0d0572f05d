/*
 * Reader keyed by the Sample Filename column that also lists cel_files in idColumnAlternativeName,
 * a field of the base TextTableReader.
 */
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    public class SampleFilenameWithAlternativeNameTextTableReader : TextTableReader, ISampleFilenameWithAlternativeNameTextTableReader
    {
        public SampleFilenameWithAlternativeNameTextTableReader()
        {
            IDColumnName = IDColumnName = "Sample Filename";
            idColumnAlternativeName = new string[] { "cel_files" };
        }
    }
}
