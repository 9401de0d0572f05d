/*
 * One sample's values across probesets, holding the sample's index, its ID and one RawData per
 * probeset.
 */
namespace DataAccess.Interfaces
{
    public class SampleColumn
    {
        public readonly int SampleIndex;
        public readonly string SampleID;
        public readonly RawData[] Probesets;

        public SampleColumn(RawData[] probesets, int sampleIndex, string sampleID)
        {
            Probesets = probesets;
            SampleIndex = sampleIndex;
            SampleID = sampleID;
        }
    }
}
