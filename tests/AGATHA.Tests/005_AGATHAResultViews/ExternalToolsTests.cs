/*
 * Checks that the external tools declared in `.extension_commands` files for one application tag
 * are listed, and that each is started with the batch. Every test gets a fresh temp folder, made
 * in the constructor and deleted with its contents in `Dispose`. The tools are shell scripts that
 * write their arguments into a sibling `.args` file. `WaitForArguments` polls for that file after
 * `ExternalToolLauncher.Start` returns. The directory service fake points the tool-folder search
 * at the temp folder and answers each pattern once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_ResultViews.ExternalTools;
using AGATHA_Services;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The External Tools tab: the tools installed for the viewer's application tag are found and
    /// started with the batch.
    /// </summary>
    public class ExternalToolsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-tools-" + Guid.NewGuid().ToString("N"));

        public ExternalToolsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>A tool: a script that writes the arguments it was given to a file.</summary>
        private string WriteTool(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // `printf '%s\n'` puts each argument on its own line. With no arguments it still
            // applies the format once, so the output is then a single empty line.
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
            // The script must carry the execute bit to be started as a process.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        private static string[] WaitForArguments(string tool)
        {
            // Polls up to 100 times at 50 ms, about five seconds. If the file never appears,
            // `ReadAllLines` throws and the test fails.
            for (int i = 0; i < 100 && !File.Exists(tool + ".args"); i++)
                Thread.Sleep(50);
            // Gives the script time to finish writing after the file first exists.
            Thread.Sleep(50);
            return File.ReadAllLines(tool + ".args");
        }

        [Fact]
        public void ToolsOfTheResultAreFoundAndStartedWithTheBatch()
        {
            string toolFolder = Path.Combine(_dir, "Zensaro Viewer Tools");
            Directory.CreateDirectory(toolFolder);
            string withFile = WriteTool(toolFolder, "one.exe");
            string plain = WriteTool(toolFolder, "two.exe");
            // This file's tag list includes "AC", the tag the service is built with. The "XY" file
            // below must stay out of the list.
            File.WriteAllText(Path.Combine(toolFolder, "tools.extension_commands"),
                "<ExtensionCommands appTags=\"AC-CN,AC\">" +
                "<Command name=\"Tool One\" toolTipText=\"Opens the batch\" assemblyFile=\"one.exe\" PassInputFile=\"true\"/>" +
                "<Command name=\"Tool Two\" assemblyFile=\"two.exe\"/>" +
                "</ExtensionCommands>");
            File.WriteAllText(Path.Combine(toolFolder, "other.extension_commands"),
                "<ExtensionCommands appTags=\"XY\"><Command name=\"Other\" assemblyFile=\"one.exe\"/></ExtensionCommands>");

            // Program Files, which Linux does not have, is the test folder; it is answered once.
            var directories = Fake<IDirectoryService>.Create(out var dirs);
            var answered = new HashSet<string>();
            // `HashSet.Add` is true only the first time a pattern is seen, so later lookups with
            // that pattern get an empty array. The path argument is ignored and the temp folder is
            // searched instead.
            dirs.Values["GetDirectories"] = (Func<string, string, string[]>)((path, pattern) => answered.Add(pattern) ? Directory.GetDirectories(_dir, pattern) : new string[0]);
            dirs.Values["GetFiles"] = (Func<string, string, SearchOption, string[]>)Directory.GetFiles;
            var result = Fake<IAnalysisResult>.Create(out var resultFake);
            resultFake.Values["FilePath"] = Path.Combine(_dir, "Batch 1");
            resultFake.Values["DirectoryPath"] = Path.Combine(_dir, "Batch 1");

            // The tab itself shows a WPF document; the tools it lists are started by the launcher.
            var tools = new ExternalToolsService(directories, new FileService(), "AC").ExternalTools;
            // Only the two commands of the matching file, in their file order.
            Assert.Equal(new[] { "Tool One", "Tool Two" }, tools.Select(t => t.Name));

            Assert.True(ExternalToolLauncher.Start(tools[0], result, out _));
            Assert.True(ExternalToolLauncher.Start(tools[1], result, out _));
            // Tool One has `PassInputFile`, so its single argument is the result's path.
            Assert.Equal(new[] { Path.Combine(_dir, "Batch 1") }, WaitForArguments(withFile));
            Assert.Equal(new[] { string.Empty }, WaitForArguments(plain));
        }

        [Fact]
        public void AToolThatCannotStartGivesTheReason()
        {
            var tool = new ExternalToolDefinition { Name = "Gone", AssemblyFile = Path.Combine(_dir, "gone.exe"), PassInputDirectory = true };
            // The executable does not exist, so `Start` returns false and fills in the error text.
            Assert.False(ExternalToolLauncher.Start(tool, Fake<IAnalysisResult>.Create(out _), out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
