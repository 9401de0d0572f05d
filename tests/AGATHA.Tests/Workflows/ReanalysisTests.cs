/*
 * Runs three of the viewer's reanalyses on a batch that best practices (automated_qc) has already
 * gone through, each test getting the batch and its opened analysis result from
 * WithGenotypedBatch. Each test builds a reanalysis workflow of one type over the result and turns
 * it into an analysis workflow with the batch's logging and configuration. It then calls that
 * workflow's run method with the batch's snp-posteriors file. The checks read back what the run
 * left in the batch or the result: SNP QC lists and saved thresholds, the supplemental folder, or
 * changed genotype calls.
 */
using System.IO;
using System.Linq;
using AGATHA_Library;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Blob;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// The viewer's reanalysis runs on a genotyped batch (SNP metrics, PS supplemental, OTV
    /// caller), started as the viewer starts them: a workflow over the batch and one program run.
    /// </summary>
    public class ReanalysisTests
    {
        /// <summary>
        /// The result is disposed inside the batch's using, so the batch folder still exists while
        /// the test reads it and the result is closed before the batch is cleaned up.
        /// </summary>
        private static void WithGenotypedBatch(System.Action<WorkflowBatch, IAnalysisResult> test)
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                var service = batch.Service();
                // The run's status is not asserted here; the tests see its outcome through the
                // files and parts they read.
                WorkflowBatch.RunToEnd(service, batch.Create(service, WorkflowBatch.Mode("automated_qc")));
                using (var result = AnalysisResult.Open(batch.Output, null, true))
                    test(batch, result);
            }
        }

        [Fact]
        public void SnpMetricsRerunClassifiesWithTheNewThresholdsAndSavesThem()
        {
            WithGenotypedBatch((batch, result) =>
            {
                // With a call-rate cutoff above every probeset's, each one falls below it.
                batch.Thresholds.Categories.Single(c => c.Name == "snp_qc").Thresholds.Single(t => t.Name == "cr-cutoff").Value = "100.5";
                // The threshold is changed before the workflow is made, so the rerun reclassifies
                // with 100.5.
                var workflow = batch.Reanalysis(result, WorkflowType.WorkflowRegenerateSNPMetrics);
                var analysis = AbstractAnalysisWorkflow.CreateAnalysisWorkflow(workflow, batch.Logging, batch.Configuration);

                Assert.True(analysis.RunSnpqcWorkflow(result, batch.OutputFile("AxiomGT1.snp-posteriors.txt"), batch.OutputFile("none.multi.txt"), false, false), workflow.Message);

                // Only the header line is left: no probeset is recommended.
                Assert.Equal(new[] { "probeset_id" }, batch.Lines(@"SNPolisher\Recommended.ps"));
                // Minus one for the header line: all 12 genotyping probesets fall below the
                // call-rate cutoff.
                Assert.Equal(12, batch.Lines(@"SNPolisher\CallRateBelowThreshold.ps").Length - 1);
                // Read from the result, not from batch.Thresholds, so this checks that the run
                // saved the new value.
                Assert.Equal("100.5", result.GetThresholdConfiguration().Categories.Single(c => c.Name == "snp_qc").Thresholds.Single(t => t.Name == "cr-cutoff").Value);
            });
        }

        [Fact]
        public void PsSupplementalRecoversProbesetsIntoItsFolder()
        {
            WithGenotypedBatch((batch, result) =>
            {
                // As the viewer starts it: the batch's Ps.performance.txt is first extracted under
                // its own name into a new temporary folder (a new temp file path).
                string performance = Path.Combine(Path.Combine(batch.Dir, System.Guid.NewGuid() + ".temp"), "Ps.performance.txt");
                result.ExtractByName(@"SNPolisher\Ps.performance.txt", performance);
                // The extracted copy matches the batch's file line for line.
                Assert.Equal(batch.Lines(@"SNPolisher\Ps.performance.txt"), File.ReadAllLines(performance));
                var workflow = batch.Reanalysis(result, WorkflowType.WorkflowSupplementalCalls);
                var analysis = AbstractAnalysisWorkflow.CreateAnalysisWorkflow(workflow, batch.Logging, batch.Configuration);

                Assert.True(analysis.RunPsClassificationSupplemental(result, batch.OutputFile("AxiomGT1.snp-posteriors.txt"), _ => { }), workflow.Message);

                Assert.True(result.PartExists(@"PsClassificationSupplemental\Supplemental.snp-posteriors.txt"));
                Assert.NotNull(result.GetThresholdConfiguration());
            });
        }

        [Fact]
        public void OtvCallerMarksTheOffTargetSampleInTheGenotypes()
        {
            WithGenotypedBatch((batch, result) =>
            {
                string pids = Path.Combine(batch.Dir, "otv.ps");
                // A probeset list: a header line, then the two probesets to call.
                File.WriteAllLines(pids, new[] { "probeset_id", "AX-9", "AX-10" });
                var workflow = batch.Reanalysis(result, WorkflowType.WorkflowOTVCalls);
                var analysis = AbstractAnalysisWorkflow.CreateAnalysisWorkflow(workflow, batch.Logging, batch.Configuration);

                Assert.True(analysis.RunOtvCallerWorkflow(result, batch.OutputFile("AxiomGT1.snp-posteriors.txt"), pids, _ => { }), workflow.Message);

                Assert.True(result.PartExists(@"OTV_Caller\OTV.snp-posteriors.txt"));
                // Read after the run, so these calls come from the updated genotype matrix.
                using (var genotypes = (BlobReader)result.GetSNPDataReader())
                {
                    // s4 has little signal at AX-10: call code 12 (OTV); the others keep BB (7).
                    Assert.Equal(new sbyte[] { 7, 7, 7, 12 }, genotypes.GetProbesetRowByID("AX-10").Samples.Select(s => s.CallByte));
                }
            });
        }
    }
}
