/*
 * Returns the first numAlleles consecutive letters from 'A'; for example, 3 gives A, B, C, which
 * are the keys used by the mean, variance and covariance lookups.
 */
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class AllelesEnumerator
    {
        public static char[] Enumerate(int numAlleles)
        {
            return Enumerable.Range('A', numAlleles)
                .Select(i => (char) i)
                .ToArray();
        }

    }
}
