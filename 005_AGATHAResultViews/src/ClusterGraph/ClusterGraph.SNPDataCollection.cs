/*
 * Holds the raw data for one SNP across samples, each entry paired with its table row and sample
 * index. The list capacity and the HasData flag array are both sized to the sample count at
 * construction. GetCalls returns each entry's call in list order.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Interfaces;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class SNPRawDataVM
    {
        public readonly RawData Data;
        public readonly RowVM Row;
        public readonly int SampleIndex;
        public SNPRawDataVM(RowVM row, RawData data, int sampleIndex)
        {
            Row = row;
            Data = data;
            SampleIndex = sampleIndex;
        }
    }
    
    public class SNPDataCollection : List<SNPRawDataVM>
    {
        /// <summary>
        /// One flag per sample, all false at construction.
        /// </summary>
        public bool[] HasData { get; private set; }

        public SNPDataCollection(int sampleCount) : base(sampleCount)
        {
            HasData = new bool[sampleCount];
        }

        public string[] GetCalls()
        {
            return this.Select(item => item.Data.Call).ToArray();
        }
    }
}
