/*
 * Holds one parsed row of a multiallelic priors file: probeset id, copy number, allele count,
 * cluster genotype, observation counts, and mean, variance and covariance lookups keyed by allele
 * letters. The constructor passes the flat mean array and the flat upper-triangular covariance
 * array to the lookup builders. The same covariance array supplies both the diagonal variances and
 * the off-diagonal pair covariances. FileName and LineNumber are filled in by the parser after
 * construction, so that each model can be traced back to its source line.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public class MultiAllelicPrior
    {
        public string ProbesetId { get; }
        public int CopyNumber { get; }
        public int NumAlleles { get; }
        public string ClusterGenoType { get; }
        public double NObsMean { get; }
        public double NObsVar { get; }

        public IDictionary<string, double> Mean { get; }
        public IDictionary<string, double> Variance { get; }
        public IDictionary<string, double> Covariance { get; }

        /// <summary>
        /// Internal setters let only code in this assembly, such as the parser, attach the source
        /// location.
        /// </summary>
        internal string FileName { get; set; }
        internal int LineNumber { get; set; }


        public MultiAllelicPrior(string probesetId, int copyNumber, int numAlleles, string genotype, double[] mean, double nObsMean, double[] covariance, double nObsVar)
        {
            ProbesetId = probesetId;
            // NumAlleles has to be assigned before the Build calls below, because each builder
            // reads it to know how many allele letters to generate.
            NumAlleles = numAlleles;
            CopyNumber = copyNumber;
            ClusterGenoType = genotype;
            Mean = BuildBeanLookup(mean);
            NObsMean = nObsMean;
            NObsVar = nObsVar;
            Covariance = BuildCovarianceLookup(covariance);
            Variance = BuildVarianceLookup(covariance);
        }

        private IDictionary<string, double> BuildVarianceLookup(double[] covariance)
        {
            return VarianceLookupBuilder.Build(covariance, NumAlleles);
        }

        private IDictionary<string, double> BuildCovarianceLookup(double[] covariance)
        {
            return CovarianceLookupBuilder.Build(covariance, NumAlleles);
        }

        private IDictionary<string, double> BuildBeanLookup(double[] mean)
        {
            return MeanLookupBuilder.Build(mean, NumAlleles);
        }
    }
}
