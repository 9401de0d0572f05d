using System;
using System.Diagnostics;
using System.IO;
using DataAccess.Services;

namespace AGATHA_ResultViews.ExternalTools
{
    /// <summary>
    /// Starts an external tool the way the External Tools tab offers it: in its own folder, with
    /// the quoted batch file when the tool takes the input file, otherwise the quoted batch folder
    /// when it takes the input directory, otherwise with no argument.
    /// </summary>
    internal static class ExternalToolLauncher
    {
        public static string GetArguments(ExternalToolDefinition tool, IAnalysisResult analysisResult)
        {
            if (tool.PassInputFile)
                return "\"" + analysisResult.FilePath + "\"";
            if (tool.PassInputDirectory)
                return "\"" + analysisResult.DirectoryPath + "\"";
            return string.Empty;
        }

        /// <summary>
        /// False, with the reason, when the tool could not be started.
        /// </summary>
        public static bool Start(ExternalToolDefinition tool, IAnalysisResult analysisResult, out string error)
        {
            error = null;
            try
            {
                var startInfo = new ProcessStartInfo(tool.AssemblyFile, GetArguments(tool, analysisResult))
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(tool.AssemblyFile) ?? string.Empty
                };
                Process.Start(startInfo)?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
