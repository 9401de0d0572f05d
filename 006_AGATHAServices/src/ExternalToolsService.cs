/*
 * Builds the list of external tool commands for the running application by scanning install
 * folders for *.extension_commands XML files. The constructor finds subfolders matching two name
 * prefixes under both Program Files folders and hands each one to SearchPath. SearchPath reads the
 * XML and appends one ExternalToolDefinition per Command element whose assembly file exists. Tools
 * accumulate in ExternalTools in discovery order, and nothing removes duplicates.
 */
using DataAccess;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.XPath;

namespace AGATHA_Services
{
    public class ExternalToolsService : IExternalToolsService
    {
        private IDirectoryService _directoryService;
        private IFileService _fileService;

        public List<ExternalToolDefinition> ExternalTools { get; private set; }

        private void SearchPath(string path, string appTag)
        {
            // The search is recursive, so definition files anywhere below the install folder are
            // picked up.
            foreach(string file in _directoryService.GetFiles(path, "*.extension_commands", System.IO.SearchOption.AllDirectories))
            {
                using (var inputStream = _fileService.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var xdoc = new XPathDocument(new StreamReader(inputStream, Encoding.UTF8));
                    var nav = xdoc.CreateNavigator();

                    // The file applies only when its appTags attribute, split on commas, contains
                    // appTag ignoring case. Entries are not trimmed, so "a, b" does not match "b".
                    if (string.IsNullOrEmpty(nav.SelectSingleNode("ExtensionCommands").GetAttribute("appTags", string.Empty).Split(',').FirstOrDefault(a => appTag.Equals(a, StringComparison.OrdinalIgnoreCase))))
                    {
                        // Tool doesn't apply to this application
                        continue;
                    }

                    foreach(XPathNavigator n in nav.Select("ExtensionCommands/Command"))
                    {
                        // Assembly paths are relative to the folder of the definition file, though
                        // a rooted assemblyFile replaces that folder under Path.Combine.
                        string assemblyFile = Path.Combine(Path.GetDirectoryName(file), n.GetAttribute("assemblyFile", string.Empty));

                        if (!_fileService.Exists(assemblyFile))
                        {
                            // Tool file does't exist
                            continue;
                        }

                        bool passInputFile = false;
                        // A missing or unparsable flag stays false, since TryParse sets its out
                        // value to false on failure.
                        bool.TryParse(n.GetAttribute("PassInputFile", string.Empty), out passInputFile);
                        bool passInputDirectory = false;
                        bool.TryParse(n.GetAttribute("PassInputDirectory", string.Empty), out passInputDirectory);

                        ExternalTools.Add(new ExternalToolDefinition()
                        {
                            Name = n.GetAttribute("name", string.Empty),
                            ToolTip = n.GetAttribute("toolTipText", string.Empty),
                            AssemblyFile = assemblyFile,
                            PassInputDirectory = passInputDirectory,
                            PassInputFile = passInputFile,
                        });
                    }
                }
            }
        }

        private void SearchPaths(string[] paths, string appTag)
        {
            foreach(var path in paths)
            {
                SearchPath(path, appTag);
            }
        }

        public ExternalToolsService(IDirectoryService directoryService, IFileService fileService, string appTag)
        {
            this._directoryService = directoryService;
            this._fileService = fileService;

            ExternalTools = new List<ExternalToolDefinition>();

            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Stripping " (x86)" turns the 32-bit folder reported to a 32-bit process into the
            // 64-bit Program Files path, so on 64-bit Windows both trees get searched.
            programFiles = programFiles.Replace(" (x86)", string.Empty);
            SearchPaths(
                _directoryService.GetDirectories(
                    programFiles, 
                    "Zensaro*"),
                appTag);

            // The same prefixes are then searched under the 32-bit folder, and results from each
            // location are appended in this order.
            programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            SearchPaths(
                _directoryService.GetDirectories(
                    programFiles,
                    "Zensaro*"),
                appTag);

            programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            programFiles = programFiles.Replace(" (x86)", string.Empty);
            SearchPaths(
                _directoryService.GetDirectories(
                    programFiles, 
                    "Brimerel Fisher Scientific*"),
                appTag);

            programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            SearchPaths(
                _directoryService.GetDirectories(
                    programFiles, 
                    "Brimerel Fisher Scientific*"),
                appTag);
        }
    }
}
