/*
 * Text table reader keyed by the probeset_id column; all parsing is inherited from
 * TextTableReader.
 */
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    public class AlternateProbesetIdTextTableReader : TextTableReader, IAlternateProbesetIdTextTableReader
    {
        public AlternateProbesetIdTextTableReader()
        {
            IDColumnName = "probeset_id";
        }
    }
}
