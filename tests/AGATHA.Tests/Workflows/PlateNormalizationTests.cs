using System.IO;
using System.Linq;
using AGATHA_Library;
using DataAccess;
using DataAccess.Blob;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// Best practices with the advanced plate normalization on (probeset_genotyping's
    /// do-plate-norm): the plate-norm steps after SNP QC, on the analysis program stand-in.
    /// </summary>
    public class PlateNormalizationTests
    {
        /// <summary>
        /// Plate P1 holds the four standard samples, plate P2 the same genotypes with the B allele
        /// read at 55 %: P2's AB and BB calls are no-calls until the plates are normalized. The
        /// sample QC thresholds let P2's samples through.
        /// </summary>
        private static WorkflowBatch TwoPlates(string minPlateSamples)
        {
            var batch = new WorkflowBatch();
            batch.AddStandardCels(false);
            foreach (var (name, genotypes) in new[] { ("t1", "AAHBBAHHAB" + "HA" + "QQ"), ("t2", "AHHBAABHAB" + "AA" + "QQ"), ("t3", "BHABBAHHBB" + "HH" + "QQ"), ("t4", "AAHBABHAAO" + "BB" + "QQ") })
                batch.AddCel(name, genotypes, "P2", null, 0.55f);
            foreach (var threshold in batch.Thresholds.Categories.Single(c => c.Name == "sample_qc").Thresholds.Where(t => t.Name != "axiom_dishqc_DQC"))
                threshold.Value = "10";
            batch.EnablePlateNorm(minPlateSamples);
            return batch;
        }

        /// <summary>Runs best practices on the batch through the workflow service; asserts that it finished.</summary>
        private static void RunBestPractices(WorkflowBatch batch)
        {
            var service = batch.Service();
            var workflow = batch.Create(service, WorkflowBatch.Mode("automated_qc"));
            // The final classification reruns the job order that SNP QC wrote as "Temp\Ps_Classification.APT2Input".
            batch.ShareFiles(workflow, "Temp\\Ps_Classification.APT2Input");

            WorkflowBatch.RunToEnd(service, workflow);

            Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message + string.Join("\n", batch.LoggedErrors));
        }

        [Fact]
        public void BestPracticesWithPlateNormRegenotypesThePlatesAndUpdatesTheCalls()
        {
            using (var batch = TwoPlates(null))
            {
                RunBestPractices(batch);
                // The normalized signals were genotyped again and classified.
                Assert.True(File.Exists(batch.OutputFile(@"PlateNorm\PlateNorm.summary.txt")));
                Assert.True(File.Exists(batch.OutputFile(@"PlateNorm\PlateNorm.calls.txt")));
                Assert.True(File.Exists(Path.Combine(batch.Output, "PlateNorm", "SNPolisher", "Recommended.ps")));
                // ps-update merged the new calls of the recommended probesets: t1 (AB at AX-3, BB at
                // AX-4) is called in the tables and in the genotype matrix that the viewer opens.
                var header = batch.Lines("AxiomGT1.calls.txt").First(l => l.StartsWith("probeset_id")).Split('\t');
                Assert.Equal("2", batch.Lines("AxiomGT1.calls.txt").Single(l => l.StartsWith("AX-4\t")).Split('\t')[System.Array.IndexOf(header, "t1.CEL")]);
                Assert.True(File.Exists(batch.OutputFile(@"SNPolisher\Ps.performance.txt")));
                using (var result = AnalysisResult.Open(batch.Output, null, true))
                {
                    var genotypes = (BlobReader)result.GetSNPDataReader();
                    var samples = genotypes.SampleIDs.ToList();
                    Assert.Equal(8, samples.Count);
                    // Call codes 6 AA, 7 BB, 8 AB.
                    Assert.Equal(8, genotypes.GetProbesetRowByID("AX-3").Samples[samples.IndexOf("t1.CEL")].CallByte);
                    Assert.Equal(7, genotypes.GetProbesetRowByID("AX-4").Samples[samples.IndexOf("t1.CEL")].CallByte);
                    genotypes.Dispose();
                }
            }
        }

        /// <summary>With the program's default preferences: disk clean-up and "reduce genotyping batch size" on.</summary>
        [Fact]
        public void PlatesSmallerThanMinPlateSamplesSkipTheRestOfThePlateNormalization()
        {
            using (var batch = TwoPlates("5"))
            {
                batch.ConfigurationFake.Values["DiskCleanup"] = true;
                RunBestPractices(batch);
                // No step after the summary step ran, and the calls stay as genotyped (11: no call).
                Assert.False(File.Exists(batch.OutputFile(@"Temp\PlateNorm_GenoTyping.APT2Input")));
                Assert.False(File.Exists(batch.OutputFile(@"PlateNorm\PlateNorm.calls.txt")));
                using (var result = AnalysisResult.Open(batch.Output, null, true))
                using (var genotypes = (BlobReader)result.GetSNPDataReader())
                    Assert.Equal(11, genotypes.GetProbesetRowByID("AX-4").Samples[genotypes.SampleIDs.ToList().IndexOf("t1.CEL")].CallByte);
            }
        }
    }
}
