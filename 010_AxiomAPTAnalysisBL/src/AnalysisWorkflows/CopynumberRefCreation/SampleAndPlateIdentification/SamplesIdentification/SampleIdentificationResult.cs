/*
 * Pairs the filtered signature SNP calls with their scores; IdentifySampleByCalls leaves
 * CalculateScoresResult null when no sample passes the call-rate cutoff.
 */
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Readers;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
  sealed class SampleIdentificationResult
  {
    public SignatureSnpCallsData SnpCalls { get; set; }
    public CalculateScoresResult CalculateScoresResult { get; set; }
  }
}
