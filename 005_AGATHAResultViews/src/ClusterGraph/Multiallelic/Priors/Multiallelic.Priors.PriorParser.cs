/*
 * Builds a MultiAllelicPrior from one column-name-to-value row, reading fixed column names and
 * tagging the result with its source file and line. A missing column or a malformed number throws
 * from the row accessors.
 */
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    static class PriorParser
    {
        public static MultiAllelicPrior Parse(IDictionary<string, string> row, string file, int line)
        {
            var probeset_id = row.GetString("probeset_id");
            var copynumber = row.GetInt("copynumber");
            var nAlleles = row.GetInt("nAlleles");
            var cluster = row.GetString("cluster");
            // The mean and covariance columns are comma-separated lists; the covariance list holds
            // the flattened upper triangle.
            var mean = row.GetDoubles("mean");
            var nObsMean = row.GetDouble("nObsMean");
            var covariance = row.GetDoubles("covariance");
            var nObsVar = row.GetDouble("nObsVar");

            return new MultiAllelicPrior(probeset_id, copynumber, nAlleles, cluster, mean, nObsMean, covariance, nObsVar)
            {
                FileName = file,
                LineNumber = line
            };
        }
    }
}
