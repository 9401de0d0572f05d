/*
 * Tests saving and loading threshold settings files in a temp folder created for each test. A
 * configuration built in code is saved and loaded back with its steps, workflow keys, thresholds
 * and operand lists. A hand-written JSON file with an older version is loaded with default
 * operands and upgraded on save. A file with an unsupported version is refused by TryLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataAccess;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class ThresholdConfigurationTests : IDisposable
    {
        /// <summary>
        /// Each instance gets a uniquely named folder, which Dispose deletes recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-thr-" + Guid.NewGuid().ToString("N"));

        public ThresholdConfigurationTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void SavedThresholdConfigurationLoadsBack()
        {
            var path = Path.Combine(_dir, "custom.threshold_settings");
            var config = new ThresholdConfiguration { AnalysisCategory = "cn_gt" };
            config.Categories.Add(new ThresholdStep
            {
                Name = "sample_qc",
                Display = "Sample QC",
                WorkflowKeys = new List<string> { "automated_qc", "sample_qc" },
                Thresholds = { new Threshold { Name = "qc_call_rate", DataType = "float", Min = 0, Max = 100, Value = "97", Operand = "≥", Operands = new List<string> { "≥", "<" } } }
            });
            config.Categories.Add(new ThresholdStep { Name = "legacy_step" });
            ThresholdConfiguration.Save(config, path);

            var read = ThresholdConfiguration.LoadConfig(path);
            // The configuration name is taken from the file name without its extension:
            // "custom.threshold_settings" gives "custom".
            Assert.Equal("custom", read.Name);
            Assert.Equal("cn_gt", read.AnalysisCategory);
            // The lookup matches "SAMPLE_QC" to the step saved as "sample_qc", so step names are
            // compared ignoring case.
            var step = ThresholdConfiguration.GetStep("SAMPLE_QC", read);
            Assert.Equal(new[] { "automated_qc", "sample_qc" }, step.WorkflowKeys);
            var threshold = ThresholdConfiguration.GetThreshold("qc_call_rate", step);
            Assert.Equal("97", threshold.Value);
            // Max was set from the integer 100 and reads back as 100f.
            Assert.Equal(100f, threshold.Max);
            Assert.Equal(new[] { "≥", "<" }, threshold.Operands);
            // A category saved without workflow keys stays a legacy category.
            Assert.Null(ThresholdConfiguration.GetStep("legacy_step", read).WorkflowKeys);
        }

        /// <summary>
        /// Old readable versions are saved as 1.0.0; a version that cannot be read makes loading fail.
        /// </summary>
        [Fact]
        public void VersionsAreUpgradedOrRejected()
        {
            var path = Path.Combine(_dir, "old.threshold_settings");
            // This threshold has no operand fields, and loading gives it the single default
            // operand "≥".
            File.WriteAllText(path, "{\"Version\":\"0.0.4\",\"categories\":[{\"name\":\"sample_qc\",\"thresholds\":[{\"Name\":\"dqc\",\"type\":\"float\",\"current_value\":\"0.82\"}]}]}");
            var old = ThresholdConfiguration.LoadConfig(path);
            Assert.Equal(new[] { "≥" }, ThresholdConfiguration.GetThreshold("dqc", ThresholdConfiguration.GetStep("sample_qc", old)).Operands);
            ThresholdConfiguration.Save(old, path);
            Assert.Equal("1.0.0", ThresholdConfiguration.LoadConfig(path).Version);

            File.WriteAllText(path, "{\"Version\":\"0.0.2\",\"categories\":[]}");
            // TryLoad reports the failure by returning false and leaving the out value null,
            // without throwing.
            Assert.False(ThresholdConfiguration.TryLoad(path, out var rejected));
            Assert.Null(rejected);
        }
    }
}
