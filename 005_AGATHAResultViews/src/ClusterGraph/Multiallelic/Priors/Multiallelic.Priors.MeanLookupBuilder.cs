/*
 * Maps each allele letter to the mean at the same position; for example, 2 alleles with [0.5, 1.2]
 * give A=0.5, B=1.2. The values array needs at least numAlleles entries, and any extras are
 * ignored.
 */
using System.Linq;
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public static class MeanLookupBuilder
    {
        public static IDictionary<string, double> Build(double[] values, int numAlleles)
        {
            return AllelesEnumerator.Enumerate(numAlleles)
                .Select((allele, index) => new {Allele = allele.ToString(), Value = values[index]})
                .ToDictionary(a => a.Allele, a => a.Value);
        }
    }
}
