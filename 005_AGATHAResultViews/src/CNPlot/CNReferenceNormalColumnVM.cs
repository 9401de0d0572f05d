/*
 * Builds a "Reference Normal" table column from a retriever that answers "Yes" or "No" for each
 * row. The retriever finds the CNCallsData whose SampleId matches the row ID. It scans the shared
 * rows collection while holding a caller-supplied lock, so the scan cannot interleave with other
 * code that locks the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNReferenceNormalColumnVM : ColumnVM
    {
        private readonly IValueRetriever<string> _cnReferenceNormalValueRetriever;

        public CNReferenceNormalColumnVM(IValueRetriever<string> valueRetriever)
            : base("Reference_Normal", "Reference Normal", SupportedColumnValueType.String)
        {
            _cnReferenceNormalValueRetriever = valueRetriever;
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.Normal; }
        }

        public override IValueRetriever<string> GetStringValueRetriever()
        {
            return _cnReferenceNormalValueRetriever;
        }

        public override ColumnVM Clone()
        {
            throw new NotSupportedException();
        }
    }

    public class CNDataReferenceNormalValueRetriever : IValueRetriever<string>
    {
        private readonly IEnumerable<CNCallsData> _rows;
        private readonly object _synclock;

        public CNDataReferenceNormalValueRetriever(IEnumerable<CNCallsData> rows, object synclock)
        {
            _rows = rows;
            // A null lock object is rejected here, but a null rows collection is not checked until
            // the first lookup.
            _synclock = synclock ?? throw new ArgumentNullException("synclock");
        }

        public bool TryGetValue(RowVM row, out string value)
        {
            value = string.Empty;
            lock (_synclock)
            {
                // This is a linear scan, so with duplicate SampleIds only the first matching entry
                // counts.
                var data = _rows.FirstOrDefault(val => val.SampleId == row.ID);
                // When no sample matches, data is null and the null-conditional gives null rather
                // than true, so a missing sample also reads "No".
                value = data?.ReferenceNormal == true ? "Yes" : "No";
            }            
            // After the lock, value is always "Yes" or "No", so this returns true whenever the
            // scan completes.
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Turns a failed TryGetValue on the given retriever into an exception instead of a false
        /// result.
        /// </summary>
        private T GetValue<T>(RowVM row, IValueRetriever<T> retriever)
        {
            T value;
            if (!retriever.TryGetValue(row, out value))
            {
                throw new Exception("Unable to retrieve value from row");
            }
            return value;
        }
    }
}
