using System.IO;
using System.Linq;
using AGATHA_Library;
using DataAccess;
using DataAccess.Blob;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// The genotyping workflows run through the workflow service, end to end, on the analysis
    /// program stand-in: best practices, sample QC, genotyping and summary only.
    /// </summary>
    public class GenotypingWorkflowTests
    {
        /// <summary>With the program's default preferences: disk clean-up and "reduce genotyping batch size" on.</summary>
        [Fact]
        public void BestPracticesRunsQcGenotypingAndSnpQcAndLeavesTheViewerFiles()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.ConfigurationFake.Values["DiskCleanup"] = true;
                batch.AddStandardCels();
                batch.RunFinished("automated_qc");
                // The sample whose alleles do not separate fails dish QC and is not genotyped.
                Assert.Contains("bad.CEL", batch.Lines(@"QC\Geno-qcResults.txt").Single(l => l.StartsWith("bad.CEL")));
                Assert.Equal(new[] { "s1.CEL", "s2.CEL", "s3.CEL", "s4.CEL" }, File.ReadAllLines(batch.OutputFile("genotyping_cel_files.txt")).Skip(1).Select(Path.GetFileName));
                Assert.True(File.Exists(batch.OutputFile(@"SNPolisher\Ps.performance.txt")));
                Assert.True(File.Exists(batch.OutputFile(@"QC\collector-qc-file.json")));
                // Genotyping wrote the genotype matrix and no call tables, and the summary was cleaned up.
                Assert.False(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")) || File.Exists(batch.OutputFile("AxiomGT1.summary.txt")));

                using (var result = AnalysisResult.Open(batch.Output, null, true))
                {
                    using (var samples = result.GetSampleTableReader())
                        Assert.Equal(5, samples.RowCount);
                    var genotypes = (BlobReader)result.GetSNPDataReader();
                    Assert.Equal(new[] { "s1.CEL", "s2.CEL", "s3.CEL", "s4.CEL" }, genotypes.SampleIDs);
                    // s1 is AA, s2 AA, s3 BB, s4 AA at AX-1 (call codes 6 AA, 7 BB).
                    Assert.Equal(new sbyte[] { 6, 6, 7, 6 }, genotypes.GetProbesetRowByID("AX-1").Samples.Select(s => s.CallByte));
                    genotypes.Dispose();
                }
            }
        }
    
        [Fact]
        public void SampleQcJudgesSamplesAndPlatesWithoutGenotyping()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                batch.RunFinished("sample_qc");
                // The QC genotyping ran on the four samples that passed dish QC, with their sex.
                var report = batch.Lines(@"QC\GenotypingQC.report.txt").Where(l => !l.StartsWith("#")).Skip(1).Select(l => l.Split('\t')).ToList();
                Assert.Equal(new[] { "s1.CEL female", "s2.CEL male", "s3.CEL female", "s4.CEL male" }, report.Select(r => r[0] + " " + r[1]));
                Assert.True(File.Exists(batch.OutputFile(@"QC\Sample_QCSummary.txt")));
                Assert.False(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")));
                using (var result = AnalysisResult.Open(batch.Output, null, true))
                using (var samples = result.GetSampleTableReader())
                {
                    Assert.Equal(5, samples.RowCount);
                    Assert.Null(result.GetSNPDataReader());
                }
            }
        }

        [Fact]
        public void GenotypingGenotypesEverySampleWithoutQc()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                batch.RunFinished("probeset_genotyping");
                Assert.False(File.Exists(batch.OutputFile(@"QC\Geno-qcResults.txt")));
                using (var result = AnalysisResult.Open(batch.Output, null, true))
                {
                    var genotypes = (BlobReader)result.GetSNPDataReader();
                    Assert.Equal(5, genotypes.SampleIDs.Length);
                    genotypes.Dispose();
                }
                Assert.True(File.Exists(batch.OutputFile(@"QC\Sample_QCFilteredCR.txt")));
            }
        }

        [Fact]
        public void SummaryOnlyWritesTheSignalsAndNoCalls()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels(false);
                batch.RunFinished("summary_only");
                // Two rows (A and B signal) a genotyping probeset; s1 is AA at AX-1.
                var summary = batch.Lines("AxiomGT1.summary.txt").Where(l => !l.StartsWith("#")).ToList();
                Assert.Equal(1 + 2 * 12, summary.Count);
                Assert.Equal("AX-1-A\t2000\t2000\t200\t2000", summary[1]);
                Assert.False(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")));
            }
        }
    
        [Fact]
        public void SampleRescueGenotypesTheChosenSamplesAndTakesTheSourceBatchQc()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                var service = batch.Service();
                WorkflowBatch.RunToEnd(service, batch.Create(service, WorkflowBatch.Mode("automated_qc")));
                // Rescue: the failed sample and two good ones, genotyped into a new batch.
                batch.Cels.RemoveAll(c => c.EndsWith("s1.CEL") || c.EndsWith("s2.CEL"));
                string rescue = Path.Combine(batch.Dir, "rescue");
                var workflow = batch.Create(service, WorkflowBatch.Mode("dual"), rescue, batch.Output);

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                var qc = File.ReadAllLines(Path.Combine(rescue, @"QC\Geno-qcResults.txt")).Where(l => !l.StartsWith("#")).Skip(1).Select(l => l.Split('\t')[0]);
                Assert.Equal(new[] { "s3.CEL", "s4.CEL", "bad.CEL" }, qc);
                // The SNPolisher folder is copied as a folder.
                Assert.True(File.Exists(Path.Combine(rescue, "SNPolisher", "Ps.performance.txt")));
                using (var result = AnalysisResult.Open(rescue, null, true))
                using (var genotypes = (BlobReader)result.GetSNPDataReader())
                    Assert.Equal(new[] { "s3.CEL", "s4.CEL", "bad.CEL" }, genotypes.SampleIDs);
            }
        }
    }
}
