/*
 * A nested dictionary from sample to design to value. Add creates the inner map on first use and
 * overwrites an existing design entry, so the last value added for a sample and design wins.
 */
using System.Collections.Generic;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
 {
    class ProbesetDesignMap
    {
        public IDictionary<string, IDictionary<string, string>> Values { get; private set; }

        public ProbesetDesignMap()
         {
            Values = new Dictionary<string, IDictionary<string, string>>();
        }

        public void Add(string sample, string design, string value)
        {
            if (!Values.ContainsKey(sample))
            {
                Values.Add(sample, new Dictionary<string, string>());
            }

            if (!Values[sample].ContainsKey(design))
            {
                Values[sample].Add(design, value);
            }
            else
            {
                Values[sample][design] = value;
            }
        }
    }
}
