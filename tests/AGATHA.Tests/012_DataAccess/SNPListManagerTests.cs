/*
 * Drives SNPListManager over a temp folder that an analysis result proxy exposes as its file and
 * directory path. A probeset list is saved, imported from a tab-separated file, edited, exported
 * and removed, with the file checked after each step. Two further tests write a list file whose
 * header lacks the probeset column. Loading it fails, the manager treats it as empty, and adding
 * to it does not overwrite it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class SNPListManagerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-snplist-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The list name includes a snpLists subfolder and a unique file name, so lists from
        /// different tests never clash.
        /// </summary>
        private readonly string _name = "snpLists/" + Guid.NewGuid().ToString("N") + ".ps";

        public SNPListManagerTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>The analysis result as the list manager sees it: its folder.</summary>
        public class ResultProxy : DispatchProxy
        {
            public string Dir;
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Both path getters return the temp folder; every other member gives null.
                return targetMethod.Name == "get_FilePath" || targetMethod.Name == "get_DirectoryPath" ? Dir : null;
            }
        }

        private SNPListManager Manager()
        {
            var result = DispatchProxy.Create<IAnalysisResult, ResultProxy>();
            ((ResultProxy)(object)result).Dir = _dir;
            return new SNPListManager(result);
        }

        private string[] FileLines(string name) => File.ReadAllLines(Path.Combine(_dir, name));

        [Fact]
        public void ProbesetList_SavedImportedExportedAndRemoved()
        {
            var manager = Manager();
            manager.AddToSnpList(_name, new[] { "AX-1", "AX-2" });
            // A saved list has the header probeset_id followed by one probeset per line.
            Assert.Equal(new[] { "probeset_id", "AX-1", "AX-2" }, FileLines(_name));
            Assert.Contains(_name, manager.GetAllSNPListNames(null));

            var import = Path.Combine(_dir, "import.txt");
            // The import has a header comment, a title row with the probeset column second, and a
            // blank line. Its last row "NC" has no second cell, so only AX-7 and AX-8 are read.
            File.WriteAllLines(import, new[] { "#%source=test", "call\tProbe Set ID", "AA\tAX-7", "", "BB\tAX-8", "NC" });
            var progress = new List<ProgressEventArgs>();
            var values = SNPList.LoadValues(File.OpenRead(import), (s, e) => progress.Add(e));
            // The loaded values are sorted before comparing, so their order does not matter.
            Assert.Equal(new[] { "AX-7", "AX-8" }, values.OrderBy(v => v));
            // The test expects three progress reports for this file.
            Assert.Equal(3, progress.Count);
            manager.CreateOrUpdateSnpList(_name, values);
            Assert.Equal(new[] { "AX-7", "AX-8" }, FileLines(_name).Skip(1).OrderBy(v => v));

            manager.RemoveFromSnpList(_name, new[] { "AX-7" });
            // The removal reaches the file once SaveAllChanges runs.
            manager.SaveAllChanges();
            Assert.Equal(new[] { "probeset_id", "AX-8" }, FileLines(_name));

            var export = Path.Combine(_dir, "export.txt");
            manager.ExportSnpList(export, _name);
            Assert.Equal(FileLines(_name), File.ReadAllLines(export));

            manager.RemoveSnpListName(_name);
            Assert.False(manager.SnpListExists(_name));
        }

        [Fact]
        public void ProbesetList_FileWithoutProbesetColumn_LoadsEmpty()
        {
            var manager = Manager();
            // This has to run before the write below, which puts the file in the snpLists
            // subfolder.
            SNPListManager.CheckSnpListFolder(_dir);
            File.WriteAllLines(Path.Combine(_dir, _name.Replace('/', Path.DirectorySeparatorChar)), new[] { "snp", "AX-1" });
            // A header without a probeset column makes LoadValues throw, but GetOrCreateSnpList
            // returns an empty list instead.
            Assert.Throws<Exception>(() => SNPList.LoadValues(File.OpenRead(Path.Combine(_dir, _name))));
            Assert.Empty(manager.GetOrCreateSnpList(_name).Values);
        }

        [Fact]
        public void ProbesetList_FileWithoutProbesetColumn_IsNotOverwrittenByAnAdd()
        {
            var manager = Manager();
            SNPListManager.CheckSnpListFolder(_dir);
            File.WriteAllLines(Path.Combine(_dir, _name), new[] { "snp", "AX-1" });
            manager.AddToSnpList(_name, new[] { "AX-2" });
            manager.SaveAllChanges();
            // The add and the save leave the file exactly as written, keeping its header and its
            // entry.
            Assert.Equal(new[] { "snp", "AX-1" }, FileLines(_name));
        }
    }
}
