using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_Resources.FindDownloadedFiles
{
    /// <summary>
    /// Finds the CEL files of a batch that was moved or downloaded, so that the paths stored with
    /// the samples no longer point at them. A missing file is looked for by name below the root
    /// folder of the batch, and then below a folder that the user is asked for. FixCELFilePath then
    /// turns a stored path into the path where the file was found.
    /// </summary>
    public class DownloadedFileLocator
    {
        private readonly List<SampleInfo> _samples;
        private readonly ILoggingService _loggingService;
        private readonly Dictionary<string, string> _foundPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DownloadedFileLocator(IEnumerable<SampleInfo> samples, ILoggingService loggingService)
        {
            _samples = samples?.ToList() ?? new List<SampleInfo>();
            _loggingService = loggingService;
        }

        /// <summary>
        /// True when every sample's file exists where it is stored or was found. Returns false when
        /// files are still missing after searching rootDirectory and the folder the user picked, or
        /// when the user cancels the folder choice.
        /// </summary>
        public bool CheckFilesLocation(IDialogService dialogService, string rootDirectory)
        {
            var missing = GetMissingFiles();
            if (missing.Count == 0) return true;

            if (!string.IsNullOrEmpty(rootDirectory) && Directory.Exists(rootDirectory))
            {
                Search(rootDirectory, missing);
                if (missing.Count == 0) return true;
            }

            while (missing.Count > 0)
            {
                if (dialogService == null) return false;
                dialogService.ShowMessage($"{missing.Count} CEL file(s) cannot be found, e.g. \"{missing.First().FileName}\"."
                                          + Environment.NewLine + "Please select the folder that holds them.", "Locate CEL Files");
                if (!dialogService.ShowSelectFolderDialog("Select the folder with the CEL files", out string folder, rootDirectory))
                    return false;

                Search(folder, missing);
            }
            return true;
        }

        /// <summary>
        /// The path where the file was found, or filePath itself when it was not searched for.
        /// </summary>
        public string FixCELFilePath(string filePath)
        {
            return filePath != null && _foundPaths.TryGetValue(filePath, out var found) ? found : filePath;
        }

        private List<SampleInfo> GetMissingFiles()
        {
            return _samples.Where(s => !File.Exists(FixCELFilePath(s.FilePath))).ToList();
        }

        /// <summary>
        /// Looks for the missing files by name below folder; those found leave the list.
        /// </summary>
        private void Search(string folder, List<SampleInfo> missing)
        {
            var filesByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                var name = Path.GetFileName(file);
                if (!filesByName.ContainsKey(name)) filesByName[name] = file;
            }

            foreach (var sample in missing.ToList())
            {
                if (!filesByName.TryGetValue(sample.FileName, out var found)) continue;

                _foundPaths[sample.FilePath] = found;
                missing.Remove(sample);
                _loggingService?.Information($"CEL file {sample.FilePath} found at {found}.");
            }
        }
    }
}
