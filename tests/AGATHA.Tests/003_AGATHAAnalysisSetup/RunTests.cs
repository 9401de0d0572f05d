using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DataAccess;
using DataAccess.TextFile;
using Zensaro.Calvin.ArraySetIO;
using Xunit;

namespace AGATHA.Tests.AnalysisSetupTests
{
    /// <summary>
    /// Run Analysis (AnalysisSetupVM.RunAnalysis) hands the filled setup to the workflow service;
    /// the tab itself cannot load here, so its hand-over is made as RunAnalysis makes it: the
    /// panels' configurations, the CEL list, the attribute file written from the imported table
    /// and the zip of the imported ARR files.
    /// </summary>
    public class RunTests
    {
        [Fact]
        public void Filled_setup_creates_and_starts_a_workflow_with_mode_cels_and_settings()
        {
            using (var h = new SetupHarness())
            {
                var (settings, thresholds) = h.CreatePanels();
                h.Choose(thresholds, "sample_qc");
                Assert.True(settings.Verify(out _) && thresholds.Verify(out _));
                var cels = new List<string> { h.WriteCel("a.CEL"), h.WriteCel("b.CEL") };
                var arr = new ArraySetData { GUID = Guid.NewGuid().ToString(), OriginalProjectName = "Proj" };
                arr.AddPhysicalArray(new PhysicalArray { GUID = Guid.NewGuid().ToString(), ArrayName = "a", LibraryPackageName = "ChipPkg", MasterFileGUID = Guid.NewGuid().ToString(), MediaType = "PlateOrStrip" });
                ArraySetWriter.Write(Path.Combine(h.Dir, "a.arr"), arr);

                var attributes = Path.Combine(h.Dir, "attributes.tmp");
                var reader = new SampleFilenameWithAlternativeNameTextTableReader();
                File.WriteAllText(Path.Combine(h.Dir, "samples.txt"), "Sample Filename\tGender\n" + cels[1] + "\tmale\n");
                reader.Initialize(File.OpenRead(Path.Combine(h.Dir, "samples.txt")));
                using (var sw = new StreamWriter(attributes))
                {
                    reader.Reset();
                    TextTableWriter.Write(sw, reader, reader.IDColumnName);
                }
                var arrZip = Path.Combine(h.Dir, "arr.tmp");
                using (var archive = ZipFile.Open(arrZip, ZipArchiveMode.Create))
                    archive.CreateEntryFromFile(Path.Combine(h.Dir, "a.arr"), "a.arr");

                var output = h.Config.DefaultOutputPath;
                var workflow = h.Workflows.CreateWorkflow(Guid.NewGuid(), "Batch1", h.ArrayType.Property, h.WorkflowMode.Property,
                    Path.Combine(output, "Batch1.suitcase"), Path.Combine(output, "Batch1"), cels, settings.GetCurrentConfig(true),
                    thresholds.GetCurrentConfig(), h.Library.GetPathByPackage("ChipPkg"), false, null, attributes, arrZip,
                    Guid.NewGuid(), null, null);
                h.Workflows.StartWorkflow(workflow);

                // taken from the queue and run at once (it fails later on these bare scans); the info
                // file is read once the run has let go of it
                Assert.NotEqual(WorkflowStatus.Queued, workflow.Status);
                SetupHarness.WaitFor(() => workflow.Status != WorkflowStatus.Running);
                var infoFile = Directory.GetFiles(h.Config.WorkflowPath, "Batch1.*.workflowInfo").Single();
                Assert.True(WorkflowInfo.TryRead(infoFile, h.Config, out var info));
                Assert.Equal(("sample_qc", "Chip"), (info.WorkflowMode.WorkflowName, info.ChipType));
                Assert.Equal(cels, info.GetCelFileList());
                Assert.Equal("Chip.AxiomGT1.apt2.xml", info.GetAnalysisConfig().Steps[0].AnalysisFiles[0].FileName);
                Assert.Equal("0.82", info.GetThresholdConfig().Categories[0].Thresholds[0].Value);

                // the workflow puts the attributes and ARR files into the batch, where 007 reads them
                var batchAttributes = Path.Combine(h.Dir, "ATTRIBUTES");
                info.SampleAttributesFileSaveTo(Path.Combine(batchAttributes, "sampleAttributesFile.txt"), Path.Combine(batchAttributes, "arrSampleAttributeZip.zip"), true);
                Assert.Contains("male", File.ReadAllText(Path.Combine(batchAttributes, "sampleAttributesFile.txt")));
                var read = new ArraySetData();
                ArraySetParser.Parse(Path.Combine(batchAttributes, "a.arr"), read);
                Assert.Equal("Proj", read.OriginalProjectName);
               
            }
        }

        [Fact]
        public void Workflow_mode_that_Run_Analysis_stores_is_selected_again()
        {
            using (var h = new SetupHarness())
            {
                var (_, thresholds) = h.CreatePanels();
                h.Choose(thresholds, "sample_qc");
                // RunAnalysis stores CurrentWorkflowMode.ToString() under the array's package
                h.Config.SetCurrentProfileSetting("last.workflow.mode", h.WorkflowMode.Property.ToString(), "ChipPkg");

                // DetermineWorkflowModes reads it back among the modes of the configuration
                var lastUsed = h.Config.GetCurrentProfileSetting("last.workflow.mode", "ChipPkg");
                var mode = h.WorkflowModes.FirstOrDefault(w => w.Equals(WorkflowMode.Deserialize(lastUsed)));
                Assert.Same(h.WorkflowMode.Property, mode);
            }
        }
    }
}
