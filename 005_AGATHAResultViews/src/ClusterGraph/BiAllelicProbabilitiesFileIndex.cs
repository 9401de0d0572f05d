/*
 * Looks up one stored file position per identifier in a dictionary supplied by the caller, and
 * returns it wrapped in a one-element array.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class BiAllelicProbabilitiesFileIndex : IProbabilitiesFileIndex
    {
        private readonly Dictionary<string, long> _cachedLocations;

        public BiAllelicProbabilitiesFileIndex(Dictionary<string, long> cachedLocations)
        {
            _cachedLocations = cachedLocations;
        }

        public bool IndexContains(string snpId)
        {
            return _cachedLocations.ContainsKey(snpId);
        }

        public long[] GetLocation(string snpId)
        {
            // An identifier missing from the dictionary throws KeyNotFoundException, so check
            // IndexContains first.
            return new[] { _cachedLocations[snpId] };
        }
    }
}
