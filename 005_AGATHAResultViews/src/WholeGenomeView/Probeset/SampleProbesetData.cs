/*
 * Holds the probeset arrays of one sample, keyed by data type. Set stores or replaces an array,
 * and Get returns null for a type that was never set.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Probeset
{
    public class SampleProbesetData
    {
        public string SampleName { get; }

        public int SampleIndex { get; }

        /// <summary>
        /// A capacity of 4 is only a starting size; any number of data types can be stored.
        /// </summary>
        private readonly IDictionary<WGVProbesetDataType, float[]> _probesetData = new Dictionary<WGVProbesetDataType, float[]>(4);

        public SampleProbesetData(string sampleName, int sampleIndex)
        {
            SampleName = sampleName;
            SampleIndex = sampleIndex;
        }

        public void SetProbesetData(WGVProbesetDataType dataType, float[] data)
        {
            // The indexer overwrites any earlier array for the type and keeps the reference it was
            // given.
            _probesetData[dataType] = data;
        }

        public float[] GetProbesetData(WGVProbesetDataType dataType)
        {
            if (_probesetData.ContainsKey(dataType))
            {
                return _probesetData[dataType];
            }

            return null;
        }
    }
}
