/*
 * Checks that ExternalToolsService collects commands from extension command files in vendor
 * folders. It keeps only commands tagged for its application whose program file exists.
 * ProgramFilesInFolder answers the Program Files folder search with folders of a temp root, once
 * per pattern, and passes every other call to the real file system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AGATHA_Services;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAServicesTests
{
    public class ExternalToolsServiceTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-tools-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The real file system, with the vendor folders of Program Files found under a test
        /// folder: Linux has no Program Files, and there both Program Files folders are the same
        /// empty path, so a vendor folder is answered for the first of the two searches only.
        /// </summary>
        private class ProgramFilesInFolder : IDirectoryService
        {
            private readonly DirectoryService _real = new DirectoryService();
            private readonly string _root;
            /// <summary>
            /// Search patterns already answered; HashSet.Add returns false for a repeat, which then
            /// gets an empty result.
            /// </summary>
            private readonly HashSet<string> _answered = new HashSet<string>();
            public ProgramFilesInFolder(string root) { _root = root; }
            public bool Exists(string path) => _real.Exists(path);
            public void CreateDirectory(string path) => _real.CreateDirectory(path);
            public string[] GetFiles(string path) => _real.GetFiles(path);
            public string[] GetFiles(string path, string searchPattern) => _real.GetFiles(path, searchPattern);
            public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => _real.GetFiles(path, searchPattern, searchOption);
            public IEnumerable<string> EnumerateFiles(string path) => _real.EnumerateFiles(path);
            /// <summary>
            /// The path asked for is ignored; the search always runs under the root.
            /// </summary>
            public string[] GetDirectories(string path, string searchPattern) =>
                _answered.Add(searchPattern) ? _real.GetDirectories(_root, searchPattern) : new string[0];
        }

        /// <summary>
        /// Writes an extension commands file: a root element carrying the comma-separated app tags,
        /// with the command elements inside.
        /// </summary>
        private void WriteCommands(string folder, string file, string appTags, string commands)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), "<ExtensionCommands appTags=\"" + appTags + "\">" + commands + "</ExtensionCommands>");
        }

        [Fact]
        public void KeepsOnlyToolsForTheAppWhoseProgramExists()
        {
            // The commands file sits one folder below the vendor folder and is still found.
            var toolDir = Path.Combine(_dir, "Zensaro Tools", "bin");
            // The tags hold "ac" in lower case while the service is made for "AC", so tags match
            // ignoring case.
            WriteCommands(toolDir, "tools.extension_commands", "XY,ac",
                "<Command name=\"Tool One\" toolTipText=\"Runs one\" assemblyFile=\"one.exe\" PassInputFile=\"true\"/>"
                + "<Command name=\"Missing\" assemblyFile=\"missing.exe\"/>");
            // Only one.exe is created; "Missing" has no program file and is dropped.
            File.WriteAllText(Path.Combine(toolDir, "one.exe"), "");
            // Another vendor folder, but for another application.
            var otherDir = Path.Combine(_dir, "Brimerel Fisher Scientific Suite");
            // This folder's program exists, but its only tag is CN, so its command is dropped.
            WriteCommands(otherDir, "other.extension_commands", "CN", "<Command name=\"Other\" assemblyFile=\"other.exe\"/>");
            File.WriteAllText(Path.Combine(otherDir, "other.exe"), "");

            var service = new ExternalToolsService(new ProgramFilesInFolder(_dir), new FileService(), "AC");

            var tool = Assert.Single(service.ExternalTools);
            Assert.Equal("Tool One", tool.Name);
            Assert.Equal("Runs one", tool.ToolTip);
            // AssemblyFile is the full path inside the folder where the commands file was found.
            Assert.Equal(Path.Combine(toolDir, "one.exe"), tool.AssemblyFile);
            Assert.True(tool.PassInputFile);
            // PassInputDirectory is false when the attribute is absent.
            Assert.False(tool.PassInputDirectory);
        }
    }
}
