/*
 * Tests saving and reading workflow info files. Create builds a WorkflowInfo for two CEL files,
 * with an analysis configuration that holds a checked read-inbred entry and a threshold
 * configuration with one sample QC threshold. Its IConfigurationService is a DispatchProxy that
 * returns the temp folder for the log and temp directories and null for everything else. One test
 * saves the info and reads it back with TryRead, then checks the mode, status, CEL list, nested
 * configurations and the inbred penalty file. The theory edits the saved package's
 * WorkflowInfo.xml part to use the older WorkflowType parameter and an empty library path, then
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class WorkflowInfoTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-wfinfo-" + Guid.NewGuid().ToString("N"));

        public WorkflowInfoTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>The configuration service as WorkflowInfo sees it: folders and no profile settings.</summary>
        public class ConfigServiceProxy : DispatchProxy
        {
            public string Dir;
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Property getters arrive as get_ names. Every other member, including profile
                // settings, returns null.
                if (targetMethod.Name == "get_LogDirectory" || targetMethod.Name == "get_TempDirectory")
                    return Dir;
                return null;
            }
        }

        private IConfigurationService ConfigService()
        {
            var service = DispatchProxy.Create<IConfigurationService, ConfigServiceProxy>();
            ((ConfigServiceProxy)(object)service).Dir = _dir;
            return service;
        }

        private WorkflowInfo Create(string infoFile, WorkflowMode mode, string libraryPath)
        {
            var config = new AnalysisConfiguration
            {
                Name = "cfg",
                ArrayType = "Chip_1",
                Steps = new List<Step>
                {
                    new Step { Name = "general_analysis", AnalysisFiles = new List<AnalysisFile>
                    {
                        new AnalysisFile { Name = "read-inbred", IsInbred = true, IsChecked = true, ParameterValue = 0.5 }
                    } }
                }
            };
            var thresholds = new ThresholdConfiguration();
            thresholds.Categories.Add(new ThresholdStep
            {
                Name = "sample_qc",
                Thresholds = { new Threshold { Name = "axiom_dishqc_DQC", DataType = "float", Value = "0.82", Operand = "≥" } }
            });
            var cels = new List<string> { Path.Combine(_dir, "a.CEL"), Path.Combine(_dir, "b.CEL") };
            // The info file, workflow mode, library path, CEL list, both configurations and the
            // proxied service come from the test. The remaining arguments are fixed values.
            return new WorkflowInfo(infoFile, "batch1", "Chip_1", Guid.NewGuid(), "Chip_1", "Chip_1_pkg", mode,
                Path.Combine(_dir, "batch1"), Path.Combine(_dir, "batch1"), libraryPath, "default", cels, config, thresholds,
                ConfigService(), false, null, "Chip 1", null, null, null, Guid.NewGuid(), true);
        }

        [Fact]
        public void SavedWorkflowInfoLoadsWithModeStatusAndParts()
        {
            var infoFile = Path.Combine(_dir, "batch1.workflowInfo");
            var mode = new WorkflowMode
            {
                WorkflowName = "automated_qc", DisplayName = "Best Practices Workflow", HasWorkflowKeys = true,
                DiskCleanup = new List<string> { "Temp" }, Algorithms = new List<string> { "a.exe", "b.exe" }
            };
            var created = Create(infoFile, mode, _dir);
            created.Status = WorkflowStatus.Finished;
            created.Message = "done";
            created.Save();

            // Reading needs the configuration service just as creating did.
            Assert.True(WorkflowInfo.TryRead(infoFile, ConfigService(), out var read));
            Assert.Equal(created.WorkflowGuid, read.WorkflowGuid);
            Assert.Equal("automated_qc", read.WorkflowMode.WorkflowName);
            Assert.True(read.WorkflowMode.HasWorkflowKeys);
            Assert.Equal(new[] { "Temp" }, read.WorkflowMode.DiskCleanup);
            Assert.Equal(new[] { "a.exe", "b.exe" }, read.WorkflowMode.Algorithms);
            // A mode named automated_qc counts as the legacy AutomatedQCWorkflow type.
            Assert.True(read.WorkflowMode.IsLegacyEqual(WorkflowType.AutomatedQCWorkflow));
            // The service's "finished" is what the dashboard opens as "completed".
            Assert.Equal(WorkflowStatus.Completed, read.Status);
            Assert.Equal("done", read.Message);
            Assert.Equal(2, read.GetCelFileList().Count);
            Assert.Equal("0.82", ThresholdConfiguration.GetThreshold("axiom_dishqc_DQC",
                ThresholdConfiguration.GetStep("sample_qc", read.GetThresholdConfig())).Value);
            var inbred = read.GetAnalysisConfig().Steps.Single().AnalysisFiles.Single();
            Assert.True(inbred.IsChecked);
            Assert.Equal(0.5, inbred.ParameterValue);
            // A checked read-inbred entry writes one penalty row per CEL file.
            Assert.Equal(new[] { "cel_files\tinbred_het_penalty", "a.CEL\t0.5", "b.CEL\t0.5" }, File.ReadAllLines(created.InbredFilename));
        }

        /// <summary>
        /// Older info files store the workflow type name under "WorkflowType"; it must map to the
        /// workflow it names, which decides what the analysis runs and whether a file without a
        /// library folder loads (only an OTV caller run does).
        /// </summary>
        [Theory]
        [InlineData("Reanalyze2", true)]
        [InlineData("AutomatedQCWorkflow", false)]
        public void LegacyWorkflowTypeMapsToItsWorkflow(string legacyType, bool isOtv)
        {
            var infoFile = Path.Combine(_dir, legacyType + ".workflowInfo");
            // The info file must already exist after construction, without Save, because it is
            // opened next with FileMode.Open.
            Create(infoFile, WorkflowMode.FromLegacy(WorkflowType.automated_qc), _dir);
            using (var package = Package.Open(infoFile, FileMode.Open, FileAccess.ReadWrite))
            {
                // The info file is an OPC package, and the workflow parameters are stored in its
                // WorkflowInfo.xml part.
                var part = package.GetPart(PackUriHelper.CreatePartUri(new Uri("WorkflowInfo.xml", UriKind.Relative)));
                string xml;
                using (var reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read)))
                    xml = reader.ReadToEnd();
                // Finds the WorkflowMode parameter element up to its closing "/>" and replaces it
                // with a WorkflowType parameter holding the legacy name.
                var start = xml.IndexOf("<Parameter key=\"WorkflowMode\"", StringComparison.Ordinal);
                var end = xml.IndexOf("/>", start, StringComparison.Ordinal) + 2;
                xml = xml.Substring(0, start) + "<Parameter key=\"WorkflowType\" value=\"" + legacyType + "\" />" + xml.Substring(end);
                // Empties the LibraryPath value that Create stored as the temp folder.
                xml = xml.Replace("key=\"LibraryPath\" value=\"" + _dir + "\"", "key=\"LibraryPath\" value=\"\"");
                // FileMode.Create truncates the part, so none of the old bytes are left after the
                // edited XML.
                using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(stream))
                    writer.Write(xml);
            }

            // Reanalyze2 loads and AutomatedQCWorkflow fails, matching the isOtv flag for each
            // case.
            Assert.Equal(isOtv, WorkflowInfo.TryRead(infoFile, ConfigService(), out var read));
            if (isOtv)
            {
                // The legacy Reanalyze2 maps to the otv mode, which equals WorkflowOTVCalls but
                // not Supplemental and has no workflow keys.
                Assert.Equal("otv", read.WorkflowMode.WorkflowName);
                Assert.True(read.WorkflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls));
                Assert.False(read.WorkflowMode.IsLegacyEqual(WorkflowType.Supplemental));
                Assert.False(read.WorkflowMode.HasWorkflowKeys);
            }
        }
    }
}
