/*
 * Two retrievers fix the base's value type, float for median log2 ratios and string for CN states,
 * and both read values by row ID.
 */
using System.Linq;

namespace AGATHA_ResultViews.Table.Lookup
{
    public class LookupMedianLog2RatioRetreiver : LookupValueRetriever<float>
    {
        public LookupMedianLog2RatioRetreiver(ILookup<string, float> medianLoog2RatioLookup)
			: base(medianLoog2RatioLookup)
        {
        }
    }
}

namespace AGATHA_ResultViews.Table.Lookup
{
    public class LookupCNStateRetriever : LookupValueRetriever<string>
    {
        public LookupCNStateRetriever(ILookup<string, string> cnStateLookup)
            : base(cnStateLookup)
        {
        }        
    }
}
