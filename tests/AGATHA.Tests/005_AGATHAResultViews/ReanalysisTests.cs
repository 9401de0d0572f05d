using System.IO;
using System.Linq;
using AGATHA_ResultViews.ReanalyzeSNPs;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Services;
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
