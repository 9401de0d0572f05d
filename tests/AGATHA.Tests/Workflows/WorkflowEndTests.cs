using System.IO;
using DataAccess;
using Xunit;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// How a workflow ends when an analysis program fails, or when the workflow is stopped while
    /// a program runs.
    /// </summary>
    public class WorkflowEndTests
    {
        [Fact]
        public void ProgramFailureEndsTheWorkflowInErrorWithItsMessage()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels(false);
                // A CEL file with its header but no intensities: the genotyping program cannot read it.
                string broken = batch.AddCel("broken", null);
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("probeset_genotyping"));

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.Equal(WorkflowStatus.Error, workflow.Status);
                Assert.Equal("FATAL ERROR: CEL file \"" + broken + "\" has no intensity data.", workflow.Message);
                Assert.False(File.Exists(batch.OutputFile("AxiomGT1.calls.txt")));
            }
        }

        [Fact]
        public void StoppedWorkflowEndsAbortedAndRemovesWhatItWrote()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                var service = batch.Service();
                var workflow = batch.Create(service, WorkflowBatch.Mode("sample_qc"));
                // Stopped while the signature SNP program reads the CEL files.
                ((WorkflowInfo)workflow).MessageChanged += w =>
                {
                    if (w.Message == "Reading 5 CEL files.")
                        service.StopWorkflow(w);
                };

                WorkflowBatch.RunToEnd(service, workflow);

                Assert.Equal(WorkflowStatus.Aborted, workflow.Status);
                Assert.Equal("Aborted", workflow.Message);
                // The sample QC clean-up removed the signature SNP results and the CEL lists.
                Assert.False(File.Exists(batch.OutputFile(@"QC\AxiomSS1.calls.txt")));
                Assert.False(File.Exists(batch.OutputFile(@"AxiomAnalysisSuiteData\SigSnpCelList.txt")));
                Assert.False(File.Exists(batch.OutputFile(@"QC\Geno-qcResults.txt")));
            }
        }
    }
}
