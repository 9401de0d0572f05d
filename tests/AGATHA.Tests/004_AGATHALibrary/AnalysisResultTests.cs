/*
 * Tests for AnalysisResult over a batch folder on disk. CreateBatch builds the batch through
 * AnalysisResult.Create from a workflow info made with Fake, then writes a QC report, a binary
 * part, a setting and a message and saves the info. Each test then reopens the folder with Open
 * and checks one area: the stored info and files, the joined sample table, the workflow mode, the
 * analysis lock, refused folders, settings by category, and annotation replacement. Every test
 * uses its own temporary folder, which Dispose removes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Library;
using DataAccess;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHALibrary
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder and GUIDs.
    /// </summary>
    public class AnalysisResultTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-batch-" + Guid.NewGuid().ToString("N"));
        private readonly string _batch;
        private readonly Guid _workflowGuid = Guid.NewGuid();
        private readonly Guid _batchId = Guid.NewGuid();

        public AnalysisResultTests()
        {
            // Only the parent folder is created; Batch1 is left to Create, or to the test that
            // makes it empty on purpose.
            _batch = Path.Combine(_dir, "Batch1");
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        private IWorkflowInfo Workflow()
        {
            // The workflow properties that Create reads; the open test checks BatchName, the
            // package and display names, the category (from AnalysisCategory), both GUIDs and the
            // mode back after Open.
            var wf = Fake<IWorkflowInfo>.Create(out var fake);
            fake.Values = new ConcurrentDictionary<string, object>
            {
                ["SuitcaseFilePath"] = _batch,
                ["OutputPath"] = _batch,
                ["BatchName"] = "Batch1",
                ["ChipType"] = "Axiom_Test",
                ["ArrayTypeName"] = "Axiom_Test",
                ["ArrayTypePackageName"] = "Axiom_Test.r1",
                ["ArrayDisplayName"] = "Axiom Test",
                ["WorkflowMode"] = WorkflowMode.FromLegacy(WorkflowType.automated_qc),
                ["WorkflowGuid"] = _workflowGuid,
                ["BatchId"] = _batchId,
                ["Profile"] = "Default",
                ["LibraryPath"] = Path.Combine(_dir, "lib"),
                ["AnalysisCategory"] = "Human",
            };
            return wf;
        }

        private void CreateBatch()
        {
            using (var result = AnalysisResult.Create(Workflow()))
            {
                // A header line and one sample row; the open test reads back only the header line.
                using (var writer = new StreamWriter(result.GetNewDestinationStream(@"QC\Geno-qcResults.txt")))
                    writer.Write("cel_files\taxiom_dishqc_DQC\na.CEL\t0.95\n");
                // Three bytes, which come back as a stream of length 3.
                using (var source = new MemoryStream(new byte[] { 1, 2, 3 }))
                    result.AddFile(source, @"AxiomAnalysisSuiteData\sample_info.bin");
                result.SetSetting("Viewer.SampleTable", "view1");
                result.WorkflowMessages.Add("2 samples failed QC");
                // The setting and message above are expected back after Open, so the info is saved
                // before the result is disposed.
                result.SaveInfo();
            }
        }

        [Fact]
        public void CreatedBatch_OpensWithItsFilesInfoAndSettings()
        {
            CreateBatch();
            Assert.True(GlobalConfiguration.BatchInfoExists(_batch));

            using (var result = AnalysisResult.Open(_batch, null, false))
            {
                Assert.Equal("Batch1", result.BatchName);
                Assert.Equal("Axiom_Test.r1", result.ArrayTypePackageName);
                Assert.Equal("Axiom Test", result.ArrayDisplayName);
                Assert.Equal("Human", result.ArrayCategory);
                Assert.Equal(_workflowGuid, result.WorkflowGuid);
                Assert.Equal(_batchId, result.BatchId);
                Assert.Equal("automated_qc", result.WorkflowMode.WorkflowName);
                Assert.Equal(new[] { "2 samples failed QC" }, result.WorkflowMessages);
                Assert.Equal("view1", result.GetSetting("Viewer.SampleTable"));

                Assert.True(result.AllPartsExist(@"QC\Geno-qcResults.txt", @"AxiomAnalysisSuiteData\sample_info.bin"));
                using (var reader = new StreamReader(result.GetStreamByName(@"QC\Geno-qcResults.txt")))
                    Assert.Equal("cel_files\taxiom_dishqc_DQC", reader.ReadLine());
                using (var stream = result.GetStreamByName(@"AxiomAnalysisSuiteData\sample_info.bin"))
                    Assert.Equal(3, stream.Length);

                // Neither CN report was written, so no part is found.
                Assert.Null(result.FirstPartThatExists(@"CNData\AxiomCN.report.txt", @"CNData\AxiomCNVMix.report.txt"));
                // Skips the missing name and returns the full path of the first file that exists.
                Assert.Equal(Path.Combine(_batch, @"QC\Geno-qcResults.txt"),
                    result.FirstFilenameThatExists(@"QC\missing.txt", @"QC\Geno-qcResults.txt"));

                result.RemoveFile(@"AxiomAnalysisSuiteData\sample_info.bin");
                Assert.False(result.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin"));
            }
        }

        [Fact]
        public void SampleTable_JoinsSampleInfoWithTheQcReports()
        {
            CreateBatch();
            using (var result = AnalysisResult.Open(_batch, null, false))
            {
                using (var stream = result.GetNewDestinationStream(@"AxiomAnalysisSuiteData\sample_info.txt"))
                    SampleInfo.SaveTo(stream, new List<SampleInfo>
                    {
                        new SampleInfo("/data/a.CEL", "B1", "A01", "f1", "r1"),
                        new SampleInfo("/data/b.CEL", "B1", "A02", "f2", "r2")
                    });
                using (var writer = new StreamWriter(result.GetNewDestinationStream(@"QC\GenotypingQC.report.txt")))
                    writer.Write("#%guid=1\ncel_files\tcall_rate\na.CEL\t98.5\nb.CEL\t91.0\n");
                using (var writer = new StreamWriter(result.GetNewDestinationStream("AxiomGT1.report.txt")))
                    writer.Write("cel_files\tcall_rate\na.CEL\t99.1\n");

                // Rows come from sample_info.txt; the QC report's call_rate becomes qc_call_rate,
                // shown as "QC call_rate", and the root report's stays call_rate.
                var table = result.GetSampleTableReader();
                var columns = table.Columns.ToDictionary(c => c.Name);
                Assert.Equal("QC call_rate", columns["qc_call_rate"].DisplayName);

                var rows = new Dictionary<string, object[]>();
                while (table.MoveNext()) rows[table.Current.ID] = table.Current.ColumnValues;
                Assert.Equal(new[] { "a.CEL", "b.CEL" }, rows.Keys.OrderBy(k => k));
                Assert.Equal("B1", rows["b.CEL"][columns["zensaro-plate-barcode"].ColumnIndex]);
                // The call rates are numbers, as the graphs and QC colours of the sample table read them.
                Assert.Equal(91f, rows["b.CEL"][columns["qc_call_rate"].ColumnIndex]);
                Assert.Equal(99.1f, rows["a.CEL"][columns["call_rate"].ColumnIndex]);
                // b.CEL has no row in AxiomGT1.report.txt, so its call_rate is null.
                Assert.Null(rows["b.CEL"][columns["call_rate"].ColumnIndex]);
            }
        }

        [Fact]
        public void WorkflowModeSetAfterOpening_IsKeptWhenClosed()
        {
            CreateBatch();
            // Opened with both flags true, as the workflow opens it; the mode set here is expected
            // back at the next Open.
            using (var result = AnalysisResult.Open(_batch, null, true, true))
                result.WorkflowMode = WorkflowMode.FromLegacy(WorkflowType.probeset_genotyping);

            using (var result = AnalysisResult.Open(_batch, null, false))
                Assert.Equal("probeset_genotyping", result.WorkflowMode.WorkflowName);
        }

        [Fact]
        public void BatchLockedForAnalysis_IsRefusedUnlessTheWorkflowOpensIt()
        {
            CreateBatch();
            // The lock is held only for the using block.
            using (GlobalConfiguration.LockForAnalysis(_batch))
            {
                // A plain Open is refused while the lock is held; the workflow's Open succeeds but
                // reports RemoveBatchLock as false.
                Assert.Throws<IOException>(() => AnalysisResult.Open(_batch, null, false));
                using (var result = AnalysisResult.Open(_batch, null, true, true))
                    Assert.False(result.RemoveBatchLock);
            }

            // With the lock released, a plain Open reports RemoveBatchLock as true.
            using (var result = AnalysisResult.Open(_batch, null, false))
                Assert.True(result.RemoveBatchLock);
        }

        [Fact]
        public void FolderWithoutBatchInfo_IsRefused()
        {
            Directory.CreateDirectory(_batch);
            // An existing folder without batch info gives InvalidDataException, and a missing
            // folder gives DirectoryNotFoundException.
            Assert.Throws<InvalidDataException>(() => AnalysisResult.Open(_batch, null, false));
            Assert.Throws<DirectoryNotFoundException>(() => AnalysisResult.Open(Path.Combine(_dir, "none"), null, false));
        }

        [Fact]
        public void Settings_AreNarrowedByCategory()
        {
            CreateBatch();
            using (var result = AnalysisResult.Open(_batch, null, false))
            {
                result.SetSetting("Viewer.ClusterGraph.PosteriorModel", "a", "Bi");
                // The same name is set twice in Multi; the later value, c, is the one read back.
                result.SetSetting("Viewer.ClusterGraph.PosteriorModel", "b", "Multi");
                result.SetSetting("Viewer.ClusterGraph.PosteriorModel", "c", "Multi");
                result.SetSetting("Viewer.Height", "42");

                Assert.Equal("a", result.GetSetting("Viewer.ClusterGraph.PosteriorModel", "Bi"));
                Assert.Equal("c", result.GetSetting("Viewer.ClusterGraph.PosteriorModel", "Multi"));
                Assert.Equal("42", result.GetSetting("Viewer.Height"));
                Assert.Null(result.GetSetting("Viewer.Width"));
                // Multi holds one key even though it was set twice.
                Assert.Equal(new[] { "Viewer.ClusterGraph.PosteriorModel" },
                    result.GetSettingsByCategory("Multi").Select(p => p.Key));
                // Viewer.SampleTable is the setting that CreateBatch saved.
                Assert.Equal(new[] { "Viewer.ClusterGraph.PosteriorModel", "Viewer.Height", "Viewer.SampleTable" },
                    result.GetNamesByPrefix("Viewer.").OrderBy(n => n));

                result.RemoveSetting("Viewer.ClusterGraph.PosteriorModel", "Bi");
                Assert.Null(result.GetSetting("Viewer.ClusterGraph.PosteriorModel", "Bi"));
                // After Bi is removed, a lookup without a category finds Multi's c.
                Assert.Equal("c", result.GetSetting("Viewer.ClusterGraph.PosteriorModel"));
            }
        }

        [Fact]
        public void AnnotationInformation_ReplacesTheEarlierOne()
        {
            CreateBatch();
            using (var result = AnalysisResult.Open(_batch, null, false))
            {
                var changed = 0;
                result.AnnotationChanged += (s, e) => changed++;
                // Each call raises AnnotationChanged once; the second replaces the whole set, so
                // the species it omits reads as null.
                result.SetAnnotationInformation("a.annot.db", new Dictionary<string, string> { ["genome-version"] = "hg19", ["genome-species"] = "Homo sapiens" });
                result.SetAnnotationInformation("b.annot.db", new Dictionary<string, string> { ["genome-version"] = "hg38" });

                Assert.Equal(2, changed);
                Assert.Equal("b.annot.db", result.AnnotationFileName);
                Assert.Equal("hg38", result.GenomeVersion);
                Assert.Null(result.GenomeSpecies);
            }
        }
    }
}
