/*
 * Holds reference genotype calls per probeset, with each array ordered like References; Add throws
 * on a repeated probeset because it uses Dictionary.Add.
 */
using System.Collections.Generic;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
    class ReferencesData
    {
        public IDictionary<string, int[]> Data { get; private set; }
        public readonly IReadOnlyList<string> References;

        public ReferencesData(List<string> references)
        {
            References = references;
            Data = new Dictionary<string, int[]>();
        }

        public void Add(string probesetValue, int[] values)
        {
            Data.Add(probesetValue, values);
        }
    }
}
