/*
 * Carries the tallies that SamplesMatcher.MatchSamples counts for each outcome, the sample count,
 * and the sample-to-new-name lookup it fills.
 */
using System.Collections.Generic;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.MatchSamples
{
  class SampleMatchResults
  {
    public int sigPass;
    public int sigMislabel;
    public int sigSkip;
    public int sigHidden;
    public int sigContam;
    public int unk_num;
    public int sigSampleCount;
    public IDictionary<string, string> NameLookup { get; set; }
  }
}
