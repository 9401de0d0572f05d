/*
 * Tests for the analysis and threshold settings panels that SetupHarness builds. Each test creates
 * both panels, chooses the sample_qc workflow and then edits one value. The two save tests write
 * the panel's current configuration into the profile folder and record it as the last-used file in
 * the profile settings. They then reload the panel and check that the saved value comes back and
 * that Restore returns to it after a later edit. The range test checks that Verify fails on a DQC
 * threshold above its maximum and passes once that step is hidden.
 */
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Configuration;
using Xunit;

namespace AGATHA.Tests.AnalysisSetupTests
{
    /// <summary>
    /// The analysis and threshold settings panels. Their Save As first asks for the name in a
    /// FileNameInputDialog (WPF), so it is followed from there: the configuration the panel gives
    /// is written where Save As writes it and recorded as the last one used, as Save As does.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void Analysis_configuration_saved_under_a_new_name_is_restored_with_its_values()
        {
            using (var h = new SetupHarness())
            {
                // The analysis panel was given the same ArrayType and WorkflowMode properties, so
                // Choose on the threshold panel also sets what the analysis panel reads.
                var (settings, thresholds) = h.CreatePanels();
                h.Choose(thresholds, "sample_qc");
                var argFile = settings.GetParameter("sample_qc", "arg-file");
                argFile.Value = "Chip.r2.AxiomGT1.apt2.xml";
                // The harness's default arg-file is Chip.AxiomGT1.apt2.xml, so switching it to the
                // r2 file counts as a change.
                Assert.True(settings.HasChanged);

                var file = Path.Combine(h.Config.GetProfileAnalysisConfigsDir(), "Mine.analysis_settings");
                // LibDir is passed as the library folder, as in the harness's own
                // SaveConfiguration call.
                AnalysisConfiguration.SaveConfiguration((AnalysisConfiguration)settings.GetCurrentConfig(true).Clone(), file, h.LibDir);
                // ConfigProxy stores this under the key "ChipPkg|last.analysis.config.file";
                // ChipPkg is the pkg_name in the harness's Chip.ax_package.
                h.Config.SetCurrentProfileSetting("last.analysis.config.file", file, "ChipPkg");
                settings.Reload();

                Assert.Equal(file, settings.CurrentConfiguration.ConfigPath);
                argFile = settings.GetParameter("sample_qc", "arg-file");
                Assert.Equal("Chip.r2.AxiomGT1.apt2.xml", argFile.Value);
                argFile.Value = "Chip.AxiomGT1.apt2.xml";
                // Restore brings back the r2 file and not the harness default, which shows the
                // reloaded configuration is the one saved as Mine.
                settings.RestoreCommand.Execute(null);
                Assert.Equal("Chip.r2.AxiomGT1.apt2.xml", argFile.Value);
                Assert.False(settings.HasChanged);
            }
        }

        [Fact]
        public void Threshold_configuration_saved_under_a_new_name_is_restored_with_its_values()
        {
            using (var h = new SetupHarness())
            {
                var (_, thresholds) = h.CreatePanels();
                h.Choose(thresholds, "sample_qc");
                thresholds.Steps[0].Parameters[0].CurrentValue = "0.9";
                Assert.True(thresholds.HasChanged);

                var file = Path.Combine(h.Config.GetProfileThresholdConfigsDir(), "Mine.ax_thresholds");
                ThresholdConfiguration.Save(thresholds.GetCurrentConfig(), file);
                h.Config.SetCurrentProfileSetting("last.threshold.config.file", file, "ChipPkg");
                // The saved file lies in the profile's threshold folder, so ConfigProxy loads it
                // with IsDefault false.
                thresholds.Reload(false);

                Assert.Equal((file, false), (thresholds.CurrentThreshold.ConfigPath, thresholds.CurrentThreshold.IsDefault));
                var dqc = thresholds.Steps[0].Parameters[0];
                Assert.Equal("0.9", dqc.CurrentValue);
                dqc.CurrentValue = "0.5";
                thresholds.RestoreCommand.Execute(null);
                Assert.Equal("0.9", dqc.CurrentValue);
            }
        }

        [Fact]
        public void Threshold_outside_its_range_fails_verification_only_while_its_step_is_shown()
        {
            using (var h = new SetupHarness())
            {
                var (_, thresholds) = h.CreatePanels();
                h.Choose(thresholds, "sample_qc");
                thresholds.Steps[0].Parameters[0].CurrentValue = "1.5";

                // DQC has Min 0 and Max 1 in the harness's thresholds, so 1.5 fails.
                Assert.False(thresholds.Verify(out var message));
                Assert.Equal("'DQC' must be between 0 and 1.", message);
                // With its step hidden, the same out-of-range value no longer fails Verify.
                thresholds.Steps[0].IsVisible = false;
                Assert.True(thresholds.Verify(out _));
            }
        }
    }
}
