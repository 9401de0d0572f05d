/*
 * Turns a row's string value into a float ordinal. Each string in the supplied list maps to its
 * 1-based position, so with "A", "B", "C" a row whose value is "B" gets 2.
 */
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNRegionValueRetriever : IValueRetriever<float>
    {
        private readonly IValueRetriever<string> _retriever;
        private readonly IDictionary<string, int> _dataList = new Dictionary<string, int>();

        
        public CNRegionValueRetriever(IValueRetriever<string> retriever, IEnumerable<string> dataList)
        {
            _retriever = retriever;
            if (dataList != null)
            {
                foreach (var item in dataList.Select((value, index) => new KeyValuePair<string, int>(value, index + 1)))
                {
                    // Duplicates are overwritten, so the later position wins: "A", "B", "A" gives
                    // "A" the value 3.
                    _dataList[item.Key] = item.Value;
                }
            }
        }

        public bool TryGetValue(RowVM row, out float value)
        {
            // Returns false with -1 when the inner retriever fails or the string is not in the
            // list. A null list leaves the map empty, so every lookup fails.
            value = -1;
            if (!_retriever.TryGetValue(row, out var key) || !_dataList.ContainsKey(key))
            {
                return false;
            }

            value = _dataList[key];
            return true;
        }
    }
}
