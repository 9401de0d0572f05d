/*
 * Looks up analysis files and parameters in the analysis result's configuration. Both lookups use
 * the "probeset_genotyping" step, or the "sample_qc" step when that one is absent, and match step
 * and file names case-insensitively through the extension methods at the bottom.
 * GetAPTXmlParameter goes one level deeper: it takes the file name of the step's "arg-file" entry,
 * finds a file of that name in the library directory of the result's array-type package, reads it
 * as an APT analysis XML and returns the named parameter's value. A missing configuration, step,
 * file or value makes each lookup return null.
 */
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;

namespace AGATHA_ResultViews.ClusterGraph.ClusterCommands
{
    public class ConfigurationReader
    {
        private readonly IAnalysisResult _analysisResult;
        private readonly ILibraryService _libraryService;

        public ConfigurationReader(IAnalysisResult analysisResult, ILibraryService libraryService)
        {
            _analysisResult = analysisResult;
            _libraryService = libraryService;
        }

        public IAnalysisFile GetAnalysisFile(string parameterKey)
        {
            var config = _analysisResult.GetAnalysisConfiguration();

            if (config == null)
            {
                return null;
            }

            // The genotyping step takes priority, so "sample_qc" is only consulted when no step
            // named "probeset_genotyping" exists.
            var step = config.FindStep("probeset_genotyping") ?? config.FindStep("sample_qc");

            if (step == null)
            {
                return null;
            }

            var file = step.FindFile(parameterKey);

            return file;
        }

        public string GetAnalysisParameter(string parameterKey)
        {
            return GetAnalysisFile(parameterKey)?.FileName;
        }

        public string GetAPTXmlParameter(string parameterKey)
        {
            var config = _analysisResult.GetAnalysisConfiguration();

            if (config == null)
            {
                return null;
            }

            var step = config.FindStep("probeset_genotyping") ?? config.FindStep("sample_qc");

            var argFileName = step?.FindFile("arg-file");

            if (string.IsNullOrWhiteSpace(argFileName?.FileName))
            {
                return null;
            }

            var packageLibDir = _libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName);
            
            // Only the bare file name of the configured arg-file is kept, so a configured
            // "dir/sub/x.xml" resolves to "x.xml" inside the package library directory, wherever
            // the configuration pointed.
            var argFilePath = Path.Combine(packageLibDir, Path.GetFileName(argFileName.FileName));

            APTAnalysisXML file;
            // The existence check short-circuits, so TryRead only runs on a file that is present;
            // an unreadable file also yields null.
            if (!File.Exists(argFilePath) || !APTAnalysisXML.TryRead(argFilePath, out file))
            {
                return null;
            }

            // The first parameter whose name matches case-insensitively wins, and a blank value is
            // reported as null, the same as an absent parameter.
            var aRGParameter = file.Parameters.FirstOrDefault(p => p.Item1.Equals(parameterKey, System.StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(aRGParameter?.Item2))
            {
                return  aRGParameter.Item2;
            }

            return null;
        }
        
    }

    public static class AnalysisConfigurationExtensions
    {
        /// <summary>
        /// Returns the first step whose name matches case-insensitively, or null when none does.
        /// </summary>
        public static IStep FindStep(this IAnalysisConfiguration config, string name)
        {
            return config.Steps.FirstOrDefault(s => s.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }

        public static IAnalysisFile FindFile(this IStep step, string name)
        {
            return step.AnalysisFiles.FirstOrDefault(f => f.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
