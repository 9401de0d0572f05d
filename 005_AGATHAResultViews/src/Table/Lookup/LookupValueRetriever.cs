/*
 * Reads a row's value from a lookup keyed by row ID and returns only the first value stored for
 * that ID. SetLookup replaces the source for all later calls.
 */
using System.Linq;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table.Lookup
{
    public class LookupValueRetriever<T> : IValueRetriever<T>
    {
        private ILookup<string, T> _lookup;

        protected LookupValueRetriever(ILookup<string, T> lookup)
        {
            _lookup = lookup;
        }

        public void SetLookup(ILookup<string, T> newLookup)
        {
            _lookup = newLookup;
        }

        public bool TryGetValue(RowVM row, out T value)
        {
            var id = row.ID;
            // An ID missing from an ILookup gives an empty sequence rather than an error, so this
            // returns false with the default of T.
            var values = _lookup[id].ToArray();
            if (values.Length > 0)
            {
                value = values[0];
                return true;
            }

            value = default(T);
            return false;
        }        
    }

}
