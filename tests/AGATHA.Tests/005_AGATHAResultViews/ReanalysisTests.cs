using System;
using System.IO;
using System.Linq;
using AGATHA_Library;
using AGATHA_Resources.FindDownloadedFiles;
using AGATHA_ResultViews.ReanalyzeSNPs;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Services;
using DataAccess.TextFile;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// A reanalysis from the probeset tab: its dialog offers the posterior models the batch holds,
    /// checks the files given, and the run with the chosen files updates the batch, whose new
    /// posteriors the next dialog offers. (No dialog service: IDialogService names WPF types.)
    /// </summary>
    public class ReanalysisTests : IClassFixture<GenotypedBatch>
    {
        private readonly GenotypedBatch _fixture;

        public ReanalysisTests(GenotypedBatch fixture)
        {
            _fixture = fixture;
        }

        private static ReanalyzeSNPsDialogVM Dialog(IAnalysisResult result, WorkflowType type) =>
            new ReanalyzeSNPsDialogVM(result, null, null, null, WorkflowMode.FromLegacy(type),
                "AxiomGT1.snp-posteriors.txt", string.Empty);

        /// <summary>
        /// The Sample tab's Sample Rescue (and Reanalyze) hand the selected samples to the main
        /// program's New Analysis tab through the setup init file; it is read back here as that tab
        /// reads it (AnalysisSetupVM.ReadSetupInitFile and PopulateSetupFromSuitcase).
        /// </summary>
        [Fact]
        public void SampleRescueHandsTheSelectedSamplesToTheAnalysisSetup()
        {
            var batch = _fixture.Batch;
            string initFile = Path.Combine(batch.Dir, "AnalysisSetupInit.txt");
            var dual = new WorkflowMode { WorkflowName = "dual", DisplayName = "Sample Rescue", HasWorkflowKeys = true };
            using (var result = _fixture.Open())
            {
                SetupInitFile.Write(initFile, result, Path.Combine(batch.Dir, Guid.NewGuid() + ".temp", "AnalysisConfiguration.analysis_settings"),
                    dual, "SampleRescue", new[] { "s2.CEL", "bad.CEL" });
            }

            var setup = new SetupInitFile();
            using (var reader = new CelFilesTextTableReader())
            {
                reader.Initialize(File.Open(initFile, FileMode.Open, FileAccess.Read, FileShare.None));
                foreach (var header in reader.Headers)
                    setup.AddHeader(header);
                while (reader.MoveNext())
                    setup.filenames.Add(reader.Current.ID.ToLower());
            }
            Assert.StartsWith("SampleRescue", setup.HeaderValue("source"));
            var mode = WorkflowMode.Deserialize(setup.HeaderValue("workflow_mode"));
            Assert.Equal(("dual", "Sample Rescue"), (mode.WorkflowName, mode.DisplayName));
            using (var suitcase = AnalysisResult.Open(setup.HeaderValue("resultFilePath"), null, false))
            {
                suitcase.OverrideAnalysisConfiguration(setup.HeaderValue("analysis_configuration"));
                Assert.Equal(batch.Analysis.Name, suitcase.GetAnalysisConfiguration().Name);
                using (var sampleInfo = File.OpenRead(Path.Combine(suitcase.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.bin")))
                    Assert.Equal(new[] { "s2.CEL", "bad.CEL" }, SampleInfo.ReadFrom(sampleInfo, true).Where(s => setup.filenames.Contains(s.FileName.ToLower())).Select(s => s.FileName));
            }
        }

        [Fact]
        public void OtvCallerRunsWithTheChosenFilesAndItsPosteriorsAreOfferedNext()
        {
            var batch = _fixture.Batch;
            using (var result = _fixture.Open())
            {
                var dialog = Dialog(result, WorkflowType.WorkflowOTVCalls);
                Assert.False(dialog.HasError);
                Assert.Equal(new[] { ("Default", "AxiomGT1.snp-posteriors.txt") }, dialog.PosteriorFiles.Select(p => (p.Item1, p.Item2)));
                Assert.Null(dialog.ThresholdSettings);

                dialog.PidFilePath = Path.Combine(batch.Dir, "missing.ps");
                Assert.False(dialog.Validate(out string error));
                Assert.StartsWith("The ProbeSet list file does not exist.", error);
                dialog.PidFilePath = Path.Combine(batch.Dir, "otv.ps");
                File.WriteAllLines(dialog.PidFilePath, new[] { "probeset_id", "AX-9", "AX-10" });
                Assert.True(dialog.Validate(out error), error);

                // The run as the viewer starts it: the batch's posterior file is copied first.
                string posteriors = Path.Combine(batch.Dir, "posteriors.txt");
                File.Copy(Path.Combine(result.DirectoryPath, dialog.CurrentPosteriorFile.Item2), posteriors);
                var workflow = batch.Reanalysis(result, WorkflowType.WorkflowOTVCalls);
                var analysis = AbstractAnalysisWorkflow.CreateAnalysisWorkflow(workflow, batch.Logging, batch.Configuration);
                Assert.True(analysis.RunOtvCallerWorkflow(result, posteriors, dialog.PidFilePath, _ => { }), workflow.Message);

                var next = Dialog(result, WorkflowType.WorkflowOTVCalls);
                Assert.Equal(new[] { "Default", "OTV" }, next.PosteriorFiles.Select(p => p.Item1));
                Assert.Equal(@"OTV_Caller\OTV.snp-posteriors.txt", next.PosteriorFiles[1].Item2);
            }
        }
    }
}
