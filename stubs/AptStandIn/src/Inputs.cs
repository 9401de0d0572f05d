// Part of the stand-in for the analysis executables (see Program.cs): the inputs it reads — tab
// tables with "#%" headers, CEL files (Calvin), the probeset design (a PGF text file) and the
// library's special SNPs.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zensaro.Data.Calvin;

namespace AptStandIn
{
    /// <summary>A tab-separated table: "#%key=value" header lines, a column line, then rows.</summary>
    internal class TextTable
    {
        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        public string[] Columns { get; set; } = new string[0];

        public List<string[]> Rows { get; } = new List<string[]>();

        public static TextTable Read(string path)
        {
            if (!File.Exists(path))
                throw new StandInException("The file \"" + path + "\" does not exist.");
            var table = new TextTable();
            foreach (string line in File.ReadLines(path))
            {
                if (line.StartsWith("#"))
                {
                    if (line.StartsWith("#%"))
                    {
                        int eq = line.IndexOf('=');
                        table.Headers.Add(eq > 0
                            ? new KeyValuePair<string, string>(line.Substring(2, eq - 2), line.Substring(eq + 1))
                            : new KeyValuePair<string, string>(line.Substring(2), string.Empty));
                    }
                    continue;
                }
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                if (table.Columns.Length == 0)
                    table.Columns = line.Split('\t');
                else
                    table.Rows.Add(line.Split('\t'));
            }
            return table;
        }

        public int ColumnIndex(string name) => Array.FindIndex(Columns, c => c.Equals(name, StringComparison.OrdinalIgnoreCase));

        public int RequireColumn(string name, string path)
        {
            int i = ColumnIndex(name);
            if (i < 0)
                throw new StandInException("The file \"" + path + "\" has no " + name + " column.");
            return i;
        }

        public static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN;
    }

    /// <summary>
    /// One CEL file: its header parameters and its probe intensities (the "Intensity" column of
    /// the "Intensity" data set, indexed by probe id - 1).
    /// </summary>
    internal class CelFile
    {
        public string Path { get; private set; }

        public string Name => System.IO.Path.GetFileName(Path.Replace('\\', '/'));

        public float[] Intensities { get; private set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static CelFile Read(string path)
        {
            if (!File.Exists(path))
                throw new StandInException("Unable to open CEL file \"" + path + "\".");
            var cel = new CelFile { Path = path };
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    CalvinProcessor processor = CalvinProcessor.OpenCalvinData(stream, out CalvinData data);
                    for (DataHeader header = data.DataHeader; header != null; header = header.ParentDataHeaders.Count > 0 ? header.ParentDataHeaders[0] : null)
                    {
                        foreach (IParameter parameter in header.Parameters)
                        {
                            if (!cel.Parameters.ContainsKey(parameter.Name))
                                cel.Parameters[parameter.Name] = parameter.ValueString;
                        }
                    }
                    DataGroup group = data.DataGroups.FirstOrDefault(g => g.DataSets.Any(d => d.Name == "Intensity"));
                    if (group == null)
                        throw new StandInException("CEL file \"" + path + "\" has no intensity data.");
                    cel.Intensities = processor.ReadColumnValues(group.Name, "Intensity", new FloatColumn("Intensity", 4));
                }
            }
            catch (StandInException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new StandInException("Unable to read CEL file \"" + path + "\": " + ex.Message);
            }
            return cel;
        }

        public static List<CelFile> ReadAll(Run run, List<string> paths)
        {
            run.Message("Reading " + paths.Count + " CEL files.");
            var cels = new List<CelFile>();
            foreach (string path in paths)
            {
                Program.CheckStopped();
                cels.Add(Read(path));
            }
            return cels;
        }

        /// <summary>The mean intensity of the probes, 0 for probes the file does not hold.</summary>
        public double Mean(IEnumerable<int> probeIds)
        {
            double sum = 0;
            int n = 0;
            foreach (int id in probeIds)
            {
                sum += id >= 1 && id <= Intensities.Length ? Intensities[id - 1] : 0;
                n++;
            }
            return n == 0 ? 0 : sum / n;
        }
    }

    /// <summary>
    /// The probeset design, from the library's PGF file (named by pgf-file): a line per probeset
    /// (id, type), an indented line per atom, a twice-indented line per probe (probe id, type).
    /// For a genotyping probeset the first atom holds the A allele probes, the second the B
    /// allele probes; a copy-number probeset has one atom.
    /// </summary>
    internal class Design
    {
        public class Probeset
        {
            public string Id;
            public string Type;
            public List<List<int>> Atoms = new List<List<int>>();
        }

        public string ChipType { get; private set; }

        public List<Probeset> Probesets { get; } = new List<Probeset>();

        public IEnumerable<Probeset> Genotyping => Probesets.Where(p => p.Atoms.Count >= 2 && !IsDishQc(p));

        /// <summary>Non-polymorphic dish QC probesets (type "dqc"): first atom the AT channel, second the GC channel.</summary>
        public IEnumerable<Probeset> DishQc => Probesets.Where(p => p.Atoms.Count >= 2 && IsDishQc(p));

        private static bool IsDishQc(Probeset p) => p.Type.Equals("dqc", StringComparison.OrdinalIgnoreCase);

        public IEnumerable<Probeset> CopyNumber => Probesets.Where(p => p.Atoms.Count == 1);


        public static Design Read(JobOrder job)
        {
            string pgf = job.LibraryFileOf("pgf-file");
            if (pgf == null)
                throw new StandInException("The probeset design (pgf-file \"" + job.Get("pgf-file") + "\") was not found.");
            var design = new Design();
            Probeset current = null;
            foreach (string line in File.ReadLines(pgf))
            {
                if (line.StartsWith("#%chip_type="))
                    design.ChipType = line.Substring("#%chip_type=".Length);
                if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line))
                    continue;
                string[] cells = line.Split('\t');
                if (!line.StartsWith("\t"))
                {
                    current = new Probeset { Id = cells[0], Type = cells.Length > 1 ? cells[1] : string.Empty };
                    design.Probesets.Add(current);
                }
                else if (current != null && !line.StartsWith("\t\t"))
                {
                    current.Atoms.Add(new List<int>());
                }
                else if (current != null && current.Atoms.Count > 0)
                {
                    current.Atoms[current.Atoms.Count - 1].Add(int.Parse(cells[2], CultureInfo.InvariantCulture));
                }
            }

            // probeset-ids limits the run to the probesets it lists.
            string ids = job.LibraryFileOf("probeset-ids");
            if (ids != null)
            {
                var table = TextTable.Read(ids);
                int col = table.RequireColumn("probeset_id", ids);
                var keep = new HashSet<string>(table.Rows.Select(r => r[col]));
                design.Probesets.RemoveAll(p => !keep.Contains(p.Id));
            }
            if (design.Probesets.Count == 0)
                throw new StandInException("The probeset design \"" + pgf + "\" holds no probeset.");
            return design;
        }
    }

    /// <summary>The library's .specialSNPs rows: probeset id, chromosome, male and female copy number.</summary>
    internal class SpecialSnps
    {
        public Dictionary<string, (string Chr, int Male, int Female)> Rows { get; } = new Dictionary<string, (string, int, int)>();

        /// <summary>The file named by special-snps, else the library's *.specialSNPs; empty when there is none.</summary>
        public static SpecialSnps Read(JobOrder job)
        {
            var result = new SpecialSnps();
            string path = job.LibraryFileOf("special-snps");
            string library = job.Get("analysis-files-path");
            if (path == null && !string.IsNullOrEmpty(library) && Directory.Exists(library))
                path = Directory.GetFiles(library, "*.specialSNPs").FirstOrDefault();
            if (path == null)
                return result;
            var table = TextTable.Read(path);
            int id = table.RequireColumn("probeset_id", path), chr = table.RequireColumn("chr", path);
            int male = table.RequireColumn("copy_male", path), female = table.RequireColumn("copy_female", path);
            foreach (var row in table.Rows)
                result.Rows[row[id]] = (row[chr], int.Parse(row[male], CultureInfo.InvariantCulture), int.Parse(row[female], CultureInfo.InvariantCulture));
            return result;
        }

        /// <summary>A probeset whose male copy number is 1 and female 2 (chrX on a human array).</summary>
        public bool IsX(string probesetId) => Rows.TryGetValue(probesetId, out var r) && r.Male == 1 && r.Female == 2;

        /// <summary>A probeset that females do not carry (chrY).</summary>
        public bool IsY(string probesetId) => Rows.TryGetValue(probesetId, out var r) && r.Female == 0;
    }
}
