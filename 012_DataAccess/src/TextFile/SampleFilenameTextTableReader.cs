/*
 * Text table reader whose rows are keyed by the Sample Filename column, otherwise unchanged from
 * TextTableReader.
 */
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    public class SampleFilenameTextTableReader : TextTableReader, ISampleFilenameTextTableReader
    {
        public SampleFilenameTextTableReader()
        {
            IDColumnName = "Sample Filename";
        }
    }
}
