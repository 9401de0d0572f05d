/*
 * Runs the base initialization, then requires CNRef\cn_ref_cel_files.txt under the workflow output
 * path, throwing FileNotFoundException with that path as the message when it is absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using AGATHA.Pipeline;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Initialization
{

    public class BestPracticesCopynumberRefStep2InitializationAction : InitializationAction
    {
        public override void Execute(ICopynumberRefCreationContext context)
        {
            base.Execute(context);
            string celListPath = Path.Combine(context.Workflow.OutputPath, "CNRef", "cn_ref_cel_files.txt");
            if (!File.Exists(celListPath))
            {
                throw new FileNotFoundException(celListPath);
            }
        }
    }
}
