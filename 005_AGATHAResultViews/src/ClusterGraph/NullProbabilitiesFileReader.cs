/*
 * Answers every query with no data: HasOtv is false, and both model lookups return a new empty
 * list that callers can iterate without null checks. Dispose does nothing.
 */
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    internal class NullProbabilitiesFileReader : IProbabilitiesFileReader
    {
        public void Dispose() { }

        public bool HasOtv() => false;

        public System.Collections.Generic.List<ClusterModel> GetModelsBySnp(string snpId, Alleles alleles, ClusterType clusterType)
        {
            return Enumerable.Empty<ClusterModel>().ToList();
        }

        public System.Collections.Generic.List<ClusterModel> GetGenericModels(Alleles alleles, ClusterType clusterType)
        {
            return GetModelsBySnp("GENERIC", alleles, clusterType);
        }
    }
}
