/*
 * When the workflow's DiskCleanup flag is set, deletes every file under OutputPath ending in .bak
 * or .bak_small. It then empties OutputPath\PlateNorm, keeping only the SNPolisher folder and
 * files named Recommended.ps, the probeset list the update-genotype-results action reads. With the
 * flag off, nothing is touched.
 */
using AGATHA.Pipeline;
using System;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization
{
    public class RemoveTempFilesAction : IPipelineAction<IAutomatedQcContext>
    {
        public string Name => "remove temporary files";

        public void Execute(IAutomatedQcContext request)
        {
            var workflow = request.Workflow;
            if (workflow.DiskCleanup)
            {
                // The "*.bak*" pattern also matches names such as x.bak2, so the Where filter
                // narrows the results to the two exact endings.
                var filesToDelete = Directory.EnumerateFiles(workflow.OutputPath, "*.bak*", SearchOption.AllDirectories)
                    .Where(f => f.EndsWith(".bak") || f.EndsWith(".bak_small"));

                foreach (var file in filesToDelete)
                {
                    File.Delete(file);
                }


                string plateNromDir = Path.Combine(workflow.OutputPath, "PlateNorm");
                // Throws DirectoryNotFoundException if PlateNorm is absent. The SNPolisher name
                // match here is case-sensitive, unlike the Recommended.ps match below.
                foreach (var dir in Directory.EnumerateDirectories(plateNromDir))
                {
                    if (!Path.GetFileName(dir).Equals("SNPolisher"))
                        Directory.Delete(dir, true);
                }

                // Delete all files except Recommended.ps in PlateNorm directory
                foreach (var file in Directory.EnumerateFiles(plateNromDir, "*", SearchOption.AllDirectories))
                {
                    if (!Path.GetFileName(file).Equals("Recommended.ps", StringComparison.OrdinalIgnoreCase))
                        File.Delete(file);
                }
            }
        }
    }
}
