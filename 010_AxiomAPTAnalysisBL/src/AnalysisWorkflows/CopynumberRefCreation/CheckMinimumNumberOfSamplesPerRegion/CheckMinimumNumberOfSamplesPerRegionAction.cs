/*
 * Checks that each copy number region has enough passing samples in its normal state. It reads the
 * region settings from the library file with the cn_region_refsettings extension, the fixed region
 * calls from the file named in the context, and the passed sample names from
 * CNRef\cn_ref_cel_files.txt. It then builds one report model per region, writes a tab-separated
 * report under the output folder, and terminates the workflow if any region fails. The report is
 * written before the check, so it exists even for a failing run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AGATHA.Pipeline;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    public sealed class CheckMinimumNumberOfSamplesPerRegionAction : IPipelineAction<ICopynumberRefCreationContext>
    {
        private const string CN_REGION_REF_SETTINGS_EXTENSION = "cn_region_refsettings";

        private const string CN_REF_DIRECTORY_NAME = "CNRef";

        #region IPipelineAction<ICopynumberRefCreationContext> Members
        public string Name => "Check minimum samples per region count";

        public void Execute(ICopynumberRefCreationContext request)
        {
            var cnRegionRefSettings = ReadCnRegionsSettings(request);
            var fixedCnRegionCallsFilePath = request.FixRegionWaveCorrectionRefSettings.FixedCnRegionCallsFile;
            var fixedCnRegionCallModels = ReadFixedCnRegionCalls(fixedCnRegionCallsFilePath);
            var passedSamples = ReadPassedSamples(request);

            var cnRegionNormalReportModelsGenerator = new CnRegionNormalReportModelsGenerator();
            var cnRegionNormalReport = new CnRegionNormalReport(
                cnRegionNormalReportModelsGenerator.Generate(cnRegionRefSettings, fixedCnRegionCallModels, passedSamples));

            var cnRefDirectoryFullPath = ConstructCnRefDirectoryFullPath(request);
            if (!Directory.Exists(cnRefDirectoryFullPath))
            {
                Directory.CreateDirectory(cnRefDirectoryFullPath);
            }

            var outputFilePath = Path.Combine(request.Workflow.OutputPath, Constants.CN_REGION_NORMAL_REPORT_FILE_NAME);
            cnRegionNormalReport.Write(outputFilePath);

            // Fails if any region's model has a Fail status; an empty report never terminates.
            if (cnRegionNormalReport.ReportNormalStateCountNotSatisfied())
            {
                request.Terminate("ERROR. No CN Reference can be made because at least one CN_Region has too few passing normal CEL files.", null);
            }
        }
        #endregion

        #region Utility
        private IEnumerable<CnRegion> ReadCnRegionsSettings(ICopynumberRefCreationContext request)
        {
            using (var cnRegionRefSettingsStream = GetCnRegionRefSettingsStream(request))
            using (var cnRegionRefSettings = new CnRegionRefSettings(cnRegionRefSettingsStream))
            {
                // Read builds a complete list while the stream is open, so the result is still
                // usable after the using blocks dispose the stream.
                return cnRegionRefSettings.Read();
            }
        }

        private Stream GetCnRegionRefSettingsStream(ICopynumberRefCreationContext request)
        {
            return new FileStream(LibHelper.GetLibFileByExt(request, CN_REGION_REF_SETTINGS_EXTENSION, false), FileMode.Open, FileAccess.Read);
        }

        private IEnumerable<FixedCnRegionCallModel> ReadFixedCnRegionCalls(string chimericFile)
        {
            using (var fixedCnRegionCallsStream = new FileStream(chimericFile, FileMode.Open, FileAccess.Read))
            using (var fixedCnRegionCalls = new FixedCnRegionCalls(fixedCnRegionCallsStream))
            {
                // As with the region settings, the calls are built into a list before the stream
                // is closed.
                return fixedCnRegionCalls.Read();
            }
        }

        private IEnumerable<string> ReadPassedSamples(ICopynumberRefCreationContext request)
        {
            // Every line is taken as a sample, and directory parts are stripped so that only bare
            // file names are compared against the sample names in the calls.
            return File.ReadAllLines(Path.Combine(request.Workflow.OutputPath, CN_REF_DIRECTORY_NAME, "cn_ref_cel_files.txt"))
                .Select(s => Path.GetFileName(s));
        }

        private string ConstructCnRefDirectoryFullPath(ICopynumberRefCreationContext request)
        {
            return Path.Combine(request.Workflow.OutputPath, CN_REF_DIRECTORY_NAME);
        }
        #endregion
    }
}
