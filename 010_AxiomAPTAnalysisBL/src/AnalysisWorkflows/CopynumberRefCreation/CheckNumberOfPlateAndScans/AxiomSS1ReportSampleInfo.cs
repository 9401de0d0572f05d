/*
 * Plain holder for one report row's barcode, CEL file and well position, kept as raw strings.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckNumberOfPlateAndScans
{
    internal sealed class AxiomSS1ReportSampleInfo
    {
        public string Barcode { get; set; }

        public string CelFile { get; set; }

        public string WellPosition { get; set; }
    }
}
