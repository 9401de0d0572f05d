using System.Collections.Generic;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// The results of a concordance run, one ConcordanceInfo per compared pair, with a look-up of a
    /// pair by its two sample names in either order.
    /// </summary>
    public class ConcordanceSet : List<ConcordanceInfo>
    {
        private readonly Dictionary<(string, string), int> _index = new Dictionary<(string, string), int>();

        public new void Add(ConcordanceInfo info)
        {
            _index[(info.BaseSample, info.RefSample)] = Count;
            base.Add(info);
        }

        /// <summary>
        /// Finds the result of a pair, looked up as (a, b) first and then as (b, a).
        /// </summary>
        public bool TryGet(string a, string b, out ConcordanceInfo info)
        {
            int index;
            if (_index.TryGetValue((a, b), out index) || _index.TryGetValue((b, a), out index))
            {
                info = this[index];
                return true;
            }
            info = default(ConcordanceInfo);
            return false;
        }
    }
}
