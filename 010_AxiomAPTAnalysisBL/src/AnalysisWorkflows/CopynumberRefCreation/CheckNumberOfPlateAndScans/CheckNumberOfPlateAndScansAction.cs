/*
 * Limits the input to copy number reference creation by reading the sample rows of
 * QC\AxiomSS1.report.txt under the output folder. It terminates the workflow if the report is
 * unavailable, if the samples span more distinct plate barcodes than the configured maximum, or if
 * any barcode and well position holds more scans than the allowed maximum.
 */
using System;
using System.Linq;

using DataAccess;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Infrastructure;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckNumberOfPlateAndScans
{
    public sealed class CheckNumberOfPlateAndScansAction : IPipelineAction<ICopynumberRefCreationContext>
    {
        public string Name => "Check minimum plate and scans count";

        public void Execute(ICopynumberRefCreationContext request)
        {
            string reportFilePath = GetReportFilePath(request.Workflow);

            if (!FileAvailabilityChecker.CheckFileAvailability(reportFilePath))
            {
                StopWorkflow(request, "AxiomSS1.report.txt file is unavailable");
            }

            var allSamples = GetAllSamples(reportFilePath);

            // Example: barcodes P1, P1 and P2 give 2 distinct plates, which terminates the
            // workflow when the maximum is 1.
            if (GetUniqueBarcodesCount(allSamples) > request.Settings.MaxPlateCount)
            {
                StopWorkflow(request, string.Format("ERROR. Detected samples from more than {0} plate.", request.Settings.MaxPlateCount));
            }

            // Samples are grouped on the barcode and well position pair; for example, two rows for
            // P1 at A01 exceed a maximum scan count of 1.
            if (GetBarcodeAndWellPositionSamplesGroups(allSamples)
                .Any(x => x.Samples.Count() > request.Settings.MaxScanCount))
            {
                StopWorkflow(request, string.Format("ERROR. Detected more than {0} CEL file for at least one well.", request.Settings.MaxScanCount));
            }
        }


        private string GetReportFilePath(IWorkflowInfo workflow)
        {
            return System.IO.Path.Combine(workflow.OutputPath, @"QC\AxiomSS1.report.txt");
        }

        private System.Collections.Generic.IEnumerable<AxiomSS1ReportSampleInfo> GetAllSamples(string reportFilePath)
        {
            using (var fileStream = new System.IO.FileStream(reportFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (var report = new AxiomSS1Report(fileStream))
            {
                return report.Samples;
            }
        }


        private int GetUniqueBarcodesCount(System.Collections.Generic.IEnumerable<AxiomSS1ReportSampleInfo> samples)
        {
            // Distinct uses default string equality, so barcodes that differ only in case count as
            // separate plates.
            return samples.Select(x => x.Barcode).Distinct().Count();
        }

        /// <summary>
        /// Pairs a barcode and well position with the report rows that share them.
        /// </summary>
        private sealed class BarcodeAndWellPositionSamplesGroup
        {
            public string Barcode { get; set; }
            public string WellPosition { get; set; }
            public System.Collections.Generic.IEnumerable<AxiomSS1ReportSampleInfo> Samples { get; set; }
        }

        private System.Collections.Generic.IEnumerable<BarcodeAndWellPositionSamplesGroup> GetBarcodeAndWellPositionSamplesGroups(System.Collections.Generic.IEnumerable<AxiomSS1ReportSampleInfo> samples)
        {
            // The anonymous type key compares both properties by value.
            return samples
                .GroupBy(x => new
                {
                    x.Barcode,
                    x.WellPosition,
                })
                .Select(x => new BarcodeAndWellPositionSamplesGroup
                {
                    Barcode = x.Key.Barcode,
                    WellPosition = x.Key.WellPosition,
                    Samples = x,
                });
        }


        /// <summary>
        /// Every failure goes through Terminate, with no separate result messages.
        /// </summary>
        private void StopWorkflow(ICopynumberRefCreationContext context, string message)
        {
            context.Terminate(message, null);
        }
    }
}
