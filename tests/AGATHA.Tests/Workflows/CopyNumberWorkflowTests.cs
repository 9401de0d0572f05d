using System.IO;
using System.Linq;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Hdf5;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// The copy-number workflows through the workflow service, on the analysis program stand-in:
    /// discovery and the reference creations (the fixed-region workflow is run and read by the
    /// viewer's readers in CNTablesTests).
    /// </summary>
    public class CopyNumberWorkflowTests
    {
        private static string[] Row(WorkflowBatch batch, string file, string first, string second) =>
            batch.Lines(file).Select(l => l.Split('\t')).Single(r => r[0] == first && r[1] == second);

        [Fact]
        public void CopyNumberDiscoveryGenotypesThenCallsSegments()
        {
            using (var batch = WorkflowBatch.CopyNumberBatch())
            {
                batch.RunFinished("copy_number_discovery");
                Assert.True(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")));
                // The deleted stretch is one segment of copy number 1.
                var segment = Row(batch, "AxiomHMM.cnsegments.txt", "del.CEL", "AX-1");
                Assert.Equal("1", segment[3]);
                Assert.Equal("AX-3", segment[2]);
            }
        }

        /// <summary>With the program's default preference to delete the reference batch once the reference is made; the queue goes on after it.</summary>
        [Fact]
        public void SimpleReferenceCreationWritesTheReferenceIntoTheLibrary()
        {
            using (var batch = WorkflowBatch.CopyNumberBatch())
            {
                batch.ConfigurationFake.Values["DeleteRefModelBatch"] = true;
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("copynumber_ref_creation"));

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                Assert.True(File.Exists(Path.Combine(batch.Library, "custom", "batch.cn_models")));
                // The sex check read the reference's counts (s1 and s3 female: heterozygous on chrX)
                // and the batch was deleted after it.
                Assert.Equal("Warning: Below recommended number of samples (at least 40 male and 40 female). Sample number is: 3 male, 2 female, and 0 unknown.",
                    workflow.WorkflowWarning);
                Assert.False(Directory.Exists(batch.Output));

                // The deleted batch freed its slot: the next workflow on the service runs.
                var next = batch.Create(service, WorkflowBatch.Mode("copynumber_ref_creation"), Path.Combine(batch.Dir, "next"));
                WorkflowBatch.RunToEnd(service, next);
                Assert.True(next.Status == WorkflowStatus.Finished, next.Status + ": " + next.Message);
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
                batch.ShareFilesWithTheReferenceSteps(workflow);

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.Equal(WorkflowStatus.Error, workflow.Status);
                Assert.Equal("ERROR. At least 5 samples are needed to make a copy number reference.", workflow.Message);
                Assert.True(File.Exists(batch.OutputFile(@"QC\GenotypingQC.report.txt")));
            }
        }
    
        [Fact]
        public void BestPracticesReferenceStepsFindTheNormalsThenMakeAndCheckTheReference()
        {
            using (var batch = WorkflowBatch.CopyNumberBatch())
            {
                batch.WriteCopyNumberReferenceLibrary(3);
                var service = batch.Service();
                var step1 = batch.Create(service, WorkflowBatch.Mode("best_practices_copynumber_ref_creation"), referenceName: "ref1.cn_models");
                batch.ShareFilesWithTheReferenceSteps(step1);
                WorkflowBatch.RunToEnd(service, step1);
                Assert.True(step1.Status == WorkflowStatus.Finished, step1.Status + ": " + step1.Message);
                Assert.True(File.Exists(batch.OutputFile(@"CNData\CNVmixUtil.cnregions.qc.txt")));

                // What the viewer does for step 2 (AGATHAAnalysisResultVM.CreateReferenceStep2Workflow):
                // a new batch with step 1's CNRef and QC files, the chosen CEL files and the
                // reference normals of step 1 as text. Step 2 reads some of them as
                // "Folder\file": one file on Windows, two names here, so both are written.
                batch.Thresholds.Categories.RemoveAll(c => c.Name == "cn_sample_qc");
                string step2Output = Path.Combine(batch.Dir, "step2");
                var step2 = batch.Create(service, WorkflowBatch.Mode("best_practices_copynumber_ref_creation_step2"), step2Output, batch.Output, "ref1.cn_models");
                foreach (string folder in new[] { "CNRef", "QC" })
                {
                    Directory.CreateDirectory(Path.Combine(step2Output, folder));
                    var files = Directory.GetFiles(Path.Combine(batch.Output, folder))
                        .Concat(Directory.GetFiles(batch.Output, folder + "\\*")).Where(f => new FileInfo(f).ResolveLinkTarget(true)?.Exists ?? true)
                        .GroupBy(f => Path.GetFileName(f).Substring(Path.GetFileName(f).IndexOf('\\') + 1));
                    foreach (var file in files)
                    {
                        File.Copy(file.First(), Path.Combine(step2Output, folder, file.Key));
                        File.Copy(file.First(), Path.Combine(step2Output, folder + "\\" + file.Key));
                    }
                }
                JobOrderHelper.CreateCelsTxtFile(batch.Cels, Path.Combine(step2Output, "CNRef"), Path.Combine(step2Output, "CNRef", "cn_ref_cel_files.txt"));
                File.Copy(Path.Combine(step2Output, "CNRef", "cn_ref_cel_files.txt"), Path.Combine(step2Output, "CNRef\\cn_ref_cel_files.txt"));
                using (var reader = new Hdf5RefFileReader())
                {
                    reader.Open(batch.OutputFile(@"AxiomAnalysisSuiteData\CN_reference_normal.a5"));
                    var normals = reader.ReadDataTableToSimpleTable("/", "CN_reference_normal");
                    // Step 1's reference normals (the viewer offers step 2 where they exist): del.CEL is not normal in R1,
                    // as the run set it (normal_cn.original, which the CN plot's Revert restores).
                    var row = normals.Rows.Single(r => r[0].ToString() == "del.CEL" && r[1].ToString() == "R1");
                    Assert.Equal(("FALSE", 1, "FALSE"), (row[2].ToString(), (int)row[3], row[normals.Columns.IndexOf("normal_cn.original")].ToString()));
                    File.WriteAllLines(Path.Combine(step2Output, "CNRef", "cnregion.ref_normals.txt"), new[] { "cel_files\tCN_Region\tCN_State" }
                        .Concat(normals.Rows.Select(r => r[0] + "\t" + r[1] + "\t" + (r[2].ToString() == "TRUE" ? r[3].ToString() : "NoCall"))));
                }

                WorkflowBatch.RunToEnd(service, step2);

                Assert.True(step2.Status == WorkflowStatus.Finished, step2.Status + ": " + step2.Message);
                Assert.True(File.Exists(Path.Combine(batch.Library, "custom", "ref1.cn_models")));
                Assert.True(File.Exists(Path.Combine(step2Output, "CNData", "CNVmixUtil.cnregions.qc.txt")));
            }
        }
    
        [Fact]
        public void InitialReferenceCreationMakesAndChecksTheReference()
        {
            using (var batch = WorkflowBatch.CopyNumberBatch())
            {
                batch.Thresholds.Categories.RemoveAll(c => c.Name == "cn_sample_qc");
                batch.WriteCopyNumberReferenceLibrary(3);
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("initial_copynumber_ref_creation"), referenceName: "initial.cn_models");
                batch.ShareFilesWithTheReferenceSteps(workflow);

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message);
                Assert.True(File.Exists(Path.Combine(batch.Library, "custom", "initial.cn_models")));
                // The region calls of the library references, for the samples identified.
                Assert.Contains("s1.CEL\tR1\t2", File.ReadAllLines(Path.Combine(batch.Output, "CNRef", "fixed_cnregion.ref_calls.txt")));
            }
        }
    }
}
