/*
 * One probeset held as read-only fields: its ID, its row position and an array of per-sample raw
 * data.
 */
namespace DataAccess.Interfaces
{
    public class ProbesetRow 
    {
        public readonly string ID;
        public readonly RawData[] Samples;
        public readonly int RowIndex;

        public ProbesetRow(string id, int rowIndex, RawData[] samples)
        {
            ID = id;
            RowIndex = rowIndex;
            Samples = samples;
        }
    }

}
