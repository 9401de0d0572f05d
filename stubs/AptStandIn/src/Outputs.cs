// Part of the stand-in for the analysis executables (see Program.cs): writing its output files.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AptStandIn
{
    internal static class Outputs
    {
        /// <summary>The batch subfolders whose files AGATHA names as "Folder\file".</summary>
        private static readonly HashSet<string> BatchFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "QC", "SNPolisher", "OTV_Caller", "PsClassificationSupplemental", "CNData", "CNRef", "PlateNorm",
            "AxiomAnalysisSuiteData", "Temp", "Logs"
        };

        public static string Format(double value) =>
            double.IsNaN(value) ? "NaN" : value.ToString("0.#####", CultureInfo.InvariantCulture);

        /// <summary>A file in an output folder, joined as the programs join it.</summary>
        public static string In(string folder, string fileName) =>
            folder.EndsWith("\\") ? folder + fileName : Path.Combine(folder, fileName);

        /// <summary>
        /// Writes a file. The programs are Windows programs: a file they write to "C:\Batch\QC\x"
        /// is read by AGATHA both as Path.Combine(batch, "QC", "x") and as
        /// Path.Combine(batch, @"QC\x"), and sometimes as batch + @"\QC\x". On Linux those are
        /// three names (a file in the QC folder, a file named "QC\x" in the batch folder, a file
        /// named "Batch\QC\x" beside it), so a file in a batch subfolder is also written under
        /// the other two.
        /// </summary>
        public static void Write(string path, Action<TextWriter> write)
        {
            Program.CheckStopped();
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                writer.NewLine = "\n";
                write(writer);
            }
            foreach (string twin in WindowsNames(path))
                File.Copy(path, twin, true);
        }

        public static void WriteBytes(string path, byte[] bytes)
        {
            Program.CheckStopped();
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, bytes);
            foreach (string twin in WindowsNames(path))
                File.Copy(path, twin, true);
        }

        private static IEnumerable<string> WindowsNames(string path)
        {
            // On Windows all names are the same file.
            if (OperatingSystem.IsWindows())
                yield break;
            var nested = NestedNames(path);
            if (nested != null)
            {
                foreach (string other in nested)
                    yield return other;
                yield break;
            }
            string name = Path.GetFileName(path);
            string dir = Path.GetDirectoryName(path);
            if (name.IndexOf('\\') > 0)
            {
                // Written as "Folder\file": the twin is the file in the folder, where that exists.
                string[] split = name.Split('\\');
                string folder = Path.Combine(new[] { dir ?? string.Empty }.Concat(split.Take(split.Length - 1)).ToArray());
                if (split.Take(split.Length - 1).All(BatchFolders.Contains) && Directory.Exists(folder))
                    yield return Path.Combine(folder, split[split.Length - 1]);
                yield break;
            }
            var parts = new List<string> { name };
            while (!string.IsNullOrEmpty(dir) && Path.GetFileName(dir).Split('\\').All(BatchFolders.Contains))
            {
                parts.Insert(0, Path.GetFileName(dir));
                dir = Path.GetDirectoryName(dir);
            }
            if (parts.Count == 1 || string.IsNullOrEmpty(dir))
                yield break;
            // "Folder\file" in the batch folder, and "Batch\Folder\file" beside it (where AGATHA
            // writes the name as batch path + @"\Folder\file").
            yield return Path.Combine(dir, string.Join("\\", parts));
            string parent = Path.GetDirectoryName(dir);
            if (!string.IsNullOrEmpty(parent))
                yield return Path.Combine(parent, Path.GetFileName(dir) + "\\" + string.Join("\\", parts));
        }

        /// <summary>
        /// A file two or more batch subfolders deep (PlateNorm\SNPolisher\x), which AGATHA names
        /// with any mix of the two separators: every other such name, with its folders made.
        /// Null for a file less deep.
        /// </summary>
        private static List<string> NestedNames(string path)
        {
            string[] split = Path.GetFileName(path).Split('\\');
            if (!split.Take(split.Length - 1).All(BatchFolders.Contains))
                return null;
            var elements = split.ToList();
            string dir = Path.GetDirectoryName(path);
            while (!string.IsNullOrEmpty(dir) && Path.GetFileName(dir).Split('\\').All(BatchFolders.Contains))
            {
                elements.InsertRange(0, Path.GetFileName(dir).Split('\\'));
                dir = Path.GetDirectoryName(dir);
            }
            int folders = elements.Count - 1;
            if (folders < 2 || string.IsNullOrEmpty(dir))
                return null;
            var names = new List<string>();
            for (int mask = 0; mask < 1 << folders; mask++)
            {
                var segments = new List<string> { dir };
                string current = elements[0];
                for (int i = 1; i <= folders; i++)
                {
                    if ((mask & (1 << (i - 1))) != 0)
                    {
                        current += "\\" + elements[i];
                    }
                    else
                    {
                        segments.Add(current);
                        current = elements[i];
                    }
                }
                segments.Add(current);
                string name = Path.Combine(segments.ToArray());
                if (name == path)
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(name));
                names.Add(name);
            }
            return names;
        }

        /// <summary>
        /// Writes a copy of a file under the name AGATHA gives it once it has moved it (on
        /// Windows AGATHA moves the file; on Linux its Windows name for the source is already the
        /// destination name, so the copy stands in for the move).
        /// </summary>
        public static void WriteMoved(string path, string movedName)
        {
            if (!OperatingSystem.IsWindows())
                File.Copy(path, Path.Combine(Path.GetDirectoryName(path), movedName), true);
        }

        /// <summary>Writes a tab table: "#%" headers, the column line, the rows.</summary>
        public static void Table(string path, IEnumerable<KeyValuePair<string, string>> headers, IEnumerable<string> columns, IEnumerable<IEnumerable<string>> rows)
        {
            Write(path, w =>
            {
                foreach (var h in headers)
                    w.WriteLine("#%" + h.Key + "=" + h.Value);
                w.WriteLine(string.Join("\t", columns));
                foreach (var row in rows)
                    w.WriteLine(string.Join("\t", row));
            });
        }

        public static List<KeyValuePair<string, string>> Headers(Run run, params (string Key, string Value)[] more)
        {
            var list = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("guid", Guid.NewGuid().ToString()),
                new KeyValuePair<string, string>("exec_guid", Guid.NewGuid().ToString()),
                new KeyValuePair<string, string>("program_name", Path.GetFileNameWithoutExtension(run.ProgramName)),
                new KeyValuePair<string, string>("program_company", "AGATHA stand-in"),
                new KeyValuePair<string, string>("create_date", DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture))
            };
            list.AddRange(more.Select(m => new KeyValuePair<string, string>(m.Key, m.Value)));
            return list;
        }
    }
}
