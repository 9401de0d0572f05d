/*
 * Supplies the copy-number state string for a table row by finding the CNCallsData whose SampleId
 * equals the row's ID in a collection owned by the caller. The search runs under the lock object
 * passed in, which any code that refills that collection must also hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

#nullable enable
namespace AGATHA_ResultViews.CNPlot
{
    public class CNDataStateValueRetriever : IValueRetriever<string>
    {
        private readonly IEnumerable<CNCallsData> _rows;
        private readonly object _synclock;

        public CNDataStateValueRetriever(IEnumerable<CNCallsData> rows, object synclock)
        {
            _rows = rows;
            _synclock = synclock ?? throw new ArgumentNullException(nameof(synclock));
        }

        public bool TryGetValue(RowVM row, out string? value)
        {
            value = string.Empty;

            lock (_synclock)
            {
                var rowData = _rows.FirstOrDefault(val => val.SampleId == row.ID);
                value = rowData?.State;
            }

            // A row with no match, a null State or an empty State all yield false.
            return !string.IsNullOrEmpty(value);
        }

        private T GetValue<T>(RowVM row, IValueRetriever<T> retriever)
        {
            if (retriever.TryGetValue(row, out var value) == false)
            {
                throw new Exception("Unable to retrieve value from row");
            }

            return value;
        }
    }
}
