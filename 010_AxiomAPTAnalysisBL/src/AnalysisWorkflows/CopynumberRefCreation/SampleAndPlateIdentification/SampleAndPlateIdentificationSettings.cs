/*
 * On/off switches read by the sample-and-plate identification step: which match-rate checks may
 * stop the run, whether samples in unexpected wells are dropped, which CEL files pass on, and
 * whether fixed-region calls are written.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification
{
    public class SampleAndPlateIdentificationSettings
    {
        public bool ChkMatchedSamplesRate { get; set; }
        public bool ChkMatchedWellRate { get; set; }
        public bool RemoveSamplesWithMismatchWells { get; set; }
        public bool PassAllSamplesThruToNextStep { get; set; }
        public bool WriteFixedRegionsCallsFile { get; set; }
    }
}
