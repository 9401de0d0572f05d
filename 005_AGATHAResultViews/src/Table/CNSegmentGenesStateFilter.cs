/*
 * Each retriever answers "what value does this row have?" by looking up the row's ID in a
 * string-keyed lookup table and returning the first match. The generic base does the lookup, and
 * the two subclasses fix the value type: strings for CN states and floats for median log2 ratios.
 * SetLookup swaps in a new table without replacing the retriever object itself.
 */
using AGATHA_Library.DataAccess;
using AGATHA_Resources;
using System.Data.SQLite;
using System.Linq;

namespace AGATHA_ResultViews.Table
{
    public class LookupCNStateRetriever : LookupValueRetriever<string>
    {
        public LookupCNStateRetriever(ILookup<string, string> cnStateLookup)
              : base(cnStateLookup)
        {

        }
    }

    public class LookupValueRetriever<T> : IValueRetriever<T>
    {
        private ILookup<string, T> _lookup;
        /// <summary>
        /// The constructor is protected, so the generic base can only be created through a
        /// subclass.
        /// </summary>
        protected LookupValueRetriever(ILookup<string, T> lookup)
        {
            _lookup = lookup;
        }

        /// <summary>
        /// Set a new lookup table while preserving existing value retrievers- needed during reloading.
        /// </summary>
        public void SetLookup(ILookup<string, T> newLookup)
        {
            _lookup = newLookup;
        }

        public bool TryGetValue(RowVM row, out T value)
        {
            // The ILookup indexer gives an empty sequence for an unknown ID, so a missing row
            // returns false with the default value. If an ID has several values, only the first is
            // used: for example, values "2" and "3" give "2".
            var enumerator = _lookup[row.ID].ToArray();
            if (enumerator.Length > 0)
            {
                value = enumerator[0];
                return true;
            }

            value = default(T);
            return false;
        }
    }

    public class LookupMedianLog2RatioRetreiver : LookupValueRetriever<float>
    {
        public LookupMedianLog2RatioRetreiver(ILookup<string, float> medianLoog2RatioLookup)
            : base(medianLoog2RatioLookup)
        {
        }
    }
}
