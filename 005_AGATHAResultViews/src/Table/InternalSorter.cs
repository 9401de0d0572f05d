/*
 * Provides comparers for sorting table rows: by probeset ID in either direction, or by a value
 * pulled from each row through an IValueRetriever and ordered by a type-specific comparer. A row
 * without a value sorts by the fixed results given at construction. Ties on equal values fall back
 * to LastSortIndex and then RowIndex. FloatComparer treats NaN as a missing value in the same way,
 * and the remaining comparers wrap CompareTo so they can be passed wherever an IComparer<T> is
 * needed.
 */
using AGATHA_ResultViews.Table.Row;
using System.Collections.Generic;

namespace AGATHA_ResultViews.Table
{
    class ProbesetIDSorter_ASC : IComparer<RowVM>
    {
        public int Compare(RowVM x, RowVM y)
        {
            return x.ID.CompareTo(y.ID);
        }
    }

    class ProbesetIDSorter_DESC : IComparer<RowVM>
    {
        public int Compare(RowVM x, RowVM y)
        {
            return y.ID.CompareTo(x.ID);
        }
    }

    /// <summary>
    /// Orders rows by the retrieved value, and a row lacking a value returns _emptyX when it is the
    /// first argument or _emptyY when it is the second. For example, with emptyX = 1 and emptyY =
    /// -1, rows without a value sort after every row that has one.
    /// </summary>
    internal class InternalSorter_ASC<T> : IComparer<RowVM>
    {
        protected IValueRetriever<T> _retriever;
        protected IComparer<T> _comparer;
        protected readonly int _emptyX;
        protected readonly int _emptyY;

        public InternalSorter_ASC(IValueRetriever<T> retriever, IComparer<T> comparer, int emptyX, int emptyY)
        {
            _retriever = retriever;
            _comparer = comparer;
            _emptyX = emptyX;
            _emptyY = emptyY;
        }

        public virtual int Compare(RowVM x, RowVM y)
        {
            T xValue, yValue;
            if (!_retriever.TryGetValue(x, out xValue))
            {
                if (!_retriever.TryGetValue(y, out yValue))
                {
                    return 0;
                }
                return _emptyX;
            }
            if (!_retriever.TryGetValue(y, out yValue))
            {
                return _emptyY;
            }
            int compareValue = _comparer.Compare(xValue, yValue);
            // On equal values, comparing LastSortIndex and then RowIndex keeps the order
            // deterministic, so rows with the same value keep a fixed relative position.
            if (compareValue == 0)
            {
                int lastSortIndex = x.LastSortIndex.CompareTo(y.LastSortIndex);
                if (lastSortIndex == 0)
                {
                    return x.RowIndex.CompareTo(y.RowIndex);
                }
                return lastSortIndex;
            }
            return compareValue;
        }
    }

    /// <summary>
    /// The same algorithm as the ascending sorter, but Compare names its parameters (y, x), so the
    /// caller's first row is y and the retrieved values are compared in reverse.
    /// </summary>
    class InternalSorter_DESC<T> : IComparer<RowVM>
    {
        protected IValueRetriever<T> _retriever;
        protected IComparer<T> _comparer;
        protected readonly int _emptyX;
        protected readonly int _emptyY;

        public InternalSorter_DESC(IValueRetriever<T> retriever, IComparer<T> comparer, int emptyX, int emptyY)
        {
            _retriever = retriever;
            _comparer = comparer;
            _emptyX = emptyX;
            _emptyY = emptyY;
        }

        /// <summary>
        /// Because the names are swapped, _emptyX is returned when the caller's second row lacks a
        /// value and _emptyY when the first row does.
        /// </summary>
        public virtual int Compare(RowVM y, RowVM x)
        {
            T xValue, yValue;
            if (!_retriever.TryGetValue(x, out xValue))
            {
                if (!_retriever.TryGetValue(y, out yValue))
                {
                    return 0;
                }
                return _emptyX;
            }
            if (!_retriever.TryGetValue(y, out yValue))
            {
                return _emptyY;
            }
            int compareValue = _comparer.Compare(xValue, yValue);
            // This tie-break calls y.CompareTo(x) with y as the caller's first row, so ties stay
            // in ascending LastSortIndex and RowIndex order even though values sort descending.
            if (compareValue == 0)
            {
                int lastSortIndex = y.LastSortIndex.CompareTo(x.LastSortIndex);
                if (lastSortIndex == 0)
                {
                    return y.RowIndex.CompareTo(x.RowIndex);
                }
                return lastSortIndex;
            }
            return compareValue;
        }
    }

    /// <summary>
    /// Treats NaN as missing rather than letting float.CompareTo place it below every number. For
    /// example, with emptyX = 1, Compare(NaN, 2f) returns 1, and two NaNs compare equal.
    /// </summary>
    class FloatComparer : IComparer<float>
    {
        private readonly int _emptyX;
        private readonly int _emptyY;

        public FloatComparer(int emptyX, int emptyY)
        {
            _emptyX = emptyX;
            _emptyY = emptyY;
        }

        public int Compare(float x, float y)
        {
            if (float.IsNaN(x))
            {
                if (float.IsNaN(y))
                {
                    return 0;
                }
                return _emptyX;
            }
            if (float.IsNaN(y))
            {
                return _emptyY;
            }
            return x.CompareTo(y);
        }
    }


    /// <summary>
    /// Plain CompareTo wrappers, so double NaN keeps the built-in ordering below every number
    /// instead of the empty-value handling.
    /// </summary>
    class DoubleComparer : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            return x.CompareTo(y);
        }
    }

    class BoolComparer : IComparer<bool>
    {
        public int Compare(bool x, bool y)
        {
            return x.CompareTo(y);
        }
    }

    class IntComparer : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            return x.CompareTo(y);
        }
    }

    class LongComparer : IComparer<long>
    {
        public int Compare(long x, long y)
        {
            return x.CompareTo(y);
        }
    }
}
