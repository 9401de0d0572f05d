using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Constants;
using DataAccess.Services;

namespace AGATHA_Resources.FindDownloadedFiles
{
    /// <summary>
    /// The content of the analysis setup init file: its "#%key=value" headers and the CEL file
    /// names it lists (lower case).
    /// </summary>
    public class SetupInitFile
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public List<string> filenames = new List<string>();

        /// <summary>
        /// A later header with the same key replaces the earlier one.
        /// </summary>
        public void AddHeader(KeyValuePair<string, string> header)
        {
            _headers[header.Key] = header.Value;
        }

        public bool HasHeader(string key)
        {
            return _headers.ContainsKey(key);
        }

        /// <summary>
        /// The value of the header, or null when there is none.
        /// </summary>
        public string HeaderValue(string key)
        {
            return _headers.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Writes the file at path in the form that the analysis setup reads: the batch folder, a
        /// copy of the batch's analysis configuration (written to configurationCopyPath), the
        /// workflow mode and the source as "#%key=value" headers, then the CEL files under
        /// cel_files.
        /// </summary>
        public static void Write(string path, IAnalysisResult result, string configurationCopyPath, WorkflowMode workflowMode,
            string source, IEnumerable<string> celFiles)
        {
            var headers = new List<string> { "#%resultFilePath=" + result.FilePath };
            if (result.PartExists(SuitcaseConstants.ANALYSIS_CONFIGURATION))
            {
                result.ExtractByName(SuitcaseConstants.ANALYSIS_CONFIGURATION, configurationCopyPath);
                headers.Add("#%analysis_configuration=" + configurationCopyPath);
            }
            headers.Add("#%workflow_mode=" + workflowMode.Serialize());
            headers.Add("#%source=" + source);
            Utils.MutexLock(() => File.WriteAllLines(path, headers.Concat(new[] { "cel_files" }).Concat(celFiles)), AppConstants.SETUP_INIT_MUTEX_NAME);
        }
    }
}
