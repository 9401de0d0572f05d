/*
 * Adds no behavior of its own to ContrastSizeClusterModelsLoader. It passes posteriors, priors,
 * specials and the allele source unchanged to the base constructor.
 */
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class Log2SignalClusterModelsLoader : ContrastSizeClusterModelsLoader
    {
        public Log2SignalClusterModelsLoader(ClusterModelsBuilder posteriors,
            ClusterModelsBuilder priors, SpecialSNPReader specials,
            System.Func<Alleles> getAlleles)
            : base(posteriors, priors, specials, getAlleles) { }
    }
}
