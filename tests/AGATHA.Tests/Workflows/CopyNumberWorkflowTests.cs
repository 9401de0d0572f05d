using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Hdf5;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// The copy-number workflows through the workflow service, on the analysis program stand-in:
    /// discovery, fixed regions and the simple reference creation.
    /// </summary>
    public class CopyNumberWorkflowTests
    {
        private static WorkflowBatch CopyNumberBatch()
        {
            var batch = new WorkflowBatch();
            batch.AddStandardCels(false);
            // One sample has one copy of AX-1 to AX-3 (region R1).
            batch.AddCel("del", "aaaBABHAAB" + "BB" + "QQ");
            batch.AddThresholds("cn_sample_qc", ("mapd-max", "0.35"), ("waviness-sd-max", "0.1"));
            return batch;
        }

        private static string[] Row(WorkflowBatch batch, string file, string first, string second) =>
            batch.Lines(file).Select(l => l.Split('\t')).Single(r => r[0] == first && r[1] == second);

        [Fact]
        public void CopyNumberDiscoveryGenotypesThenCallsSegments()
        {
            using (var batch = CopyNumberBatch())
            {
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("copy_number_discovery"));

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                Assert.True(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")));
                // The deleted stretch is one segment of copy number 1.
                Assert.Equal("1", Row(batch, @"CNData\AxiomHMM.cnsegments.txt", "del.CEL", "AX-1")[3]);
                Assert.Equal("AX-3", Row(batch, @"CNData\AxiomHMM.cnsegments.txt", "del.CEL", "AX-1")[2]);
            }
        }

        [Fact]
        public void CopyNumberFixedRegionsCallsTheLibraryRegions()
        {
            using (var batch = CopyNumberBatch())
            {
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("copy_number_fixed"));

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                Assert.Equal("1", Row(batch, @"CNData\AxiomCNVMix.cnregioncalls.txt", "del.CEL", "R1")[2]);
                Assert.Equal("2", Row(batch, @"CNData\AxiomCNVMix.cnregioncalls.txt", "del.CEL", "R2")[2]);
                Assert.Equal("2", Row(batch, @"CNData\AxiomCNVMix.cnregioncalls.txt", "s1.CEL", "R1")[2]);
            }
        }

        [Fact]
        public void SimpleReferenceCreationWritesTheReferenceIntoTheLibrary()
        {
            using (var batch = CopyNumberBatch())
            {
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("copynumber_ref_creation"));

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                string reference = Path.Combine(batch.Library, "custom", "batch.cn_models");
                Assert.Equal(1 + 12, File.ReadLines(reference).Count(l => !l.StartsWith("#")));
            }
        }
    
        [Fact]
        public void ReferenceCreationStopsWhenTooFewSamplesPassQc()
        {
            using (var batch = new WorkflowBatch())
            {
                // Four of the five samples pass sample QC; five are needed.
                batch.AddStandardCels();
                batch.WriteCopyNumberReferenceLibrary(5);
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("best_practices_copynumber_ref_creation"), referenceName: "ref1.cn_models");
                batch.ShareCelHeadersWithTheReferenceSteps(workflow);

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.Equal(WorkflowStatus.Error, workflow.Status);
                Assert.Equal("ERROR. At least 5 samples are needed to make a copy number reference.", workflow.Message);
                Assert.True(File.Exists(batch.OutputFile(@"QC\GenotypingQC.report.txt")));
            }
        }
    
        [Fact]
        public void BestPracticesReferenceStep1FindsTheReferenceNormals()
        {
            using (var batch = CopyNumberBatch())
            {
                batch.WriteCopyNumberReferenceLibrary(3);
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("best_practices_copynumber_ref_creation"), referenceName: "ref1.cn_models");
                batch.ShareCelHeadersWithTheReferenceSteps(workflow);

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                Assert.True(File.Exists(batch.OutputFile(@"CNData\CNVmixUtil.cnregions.qc.txt")));
                // The viewer offers step 2 where the reference normals exist: del.CEL is not normal in R1.
                using (var reader = new Hdf5RefFileReader())
                {
                    reader.Open(batch.OutputFile(@"AxiomAnalysisSuiteData\CN_reference_normal.a5"));
                    var normals = reader.ReadDataTableToSimpleTable("/", "CN_reference_normal");
                    var row = normals.Rows.Single(r => r[0].ToString() == "del.CEL" && r[1].ToString() == "R1");
                    Assert.Equal(("FALSE", 1), (row[2].ToString(), (int)row[3]));
                }
            }
        }
    }
}
