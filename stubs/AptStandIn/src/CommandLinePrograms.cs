// Part of the stand-in for the analysis executables (see Program.cs): the programs that the viewer
// starts with a plain command line through APT2EngineHandler instead of a job order —
// apt-format-result (genotype export to TXT, VCF, PLINK and PLINK-T), ps-bac (batch allele
// consistency of two batches) and apt-allele-translation (its job order is named by --arg-file).
//
// They read the batch's AxiomGT1.calls.txt (probeset_id, then one column of call codes per sample:
// 0 AA, 1 AB, 2 BB, -1 no call) and AxiomGT1.confidences.txt, or where the genotyping wrote no
// tables the batch's genotype matrix, and write what their callers read:
// the export files and the --log-file, QC\BAC_test.txt (probeset_id, the B allele frequency of
// each batch, passBACTest pass/fail), and the translation reports in the result folder.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AptStandIn
{
    internal static class CommandLinePrograms
    {
        /// <summary>
        /// A B allele frequency difference above this between the two batches fails the
        /// consistency test.
        /// </summary>
        private const double MaxBafDifference = 0.1;

        private static readonly string[] Programs = { "apt-format-result", "ps-bac", "apt-allele-translation" };

        public static bool Handles(string program) =>
            program != null && Programs.Contains(Path.GetFileNameWithoutExtension(program).ToLowerInvariant());

        /// <summary>Runs one of these programs; the console protocol is the one of Program.</summary>
        public static int Run(string program, string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(program).ToLowerInvariant();
            var options = new Options(args);
            var log = new StringBuilder();
            log.AppendLine(name + " " + string.Join(" ", args.SkipWhile(a => a != "--program").Skip(2)));
            string logFile = options.Get("log-file");
            try
            {
                switch (name)
                {
                    case "apt-format-result":
                        FormatResult(options, log);
                        break;
                    case "ps-bac":
                        BatchAlleleConsistency(options, log);
                        break;
                    default:
                        AlleleTranslation(options, log);
                        break;
                }
                Say(log, "Done.");
                return 0;
            }
            catch (Exception ex)
            {
                Say(log, "FATAL ERROR: " + ex.Message);
                return 1;
            }
            finally
            {
                if (!string.IsNullOrEmpty(logFile))
                {
                    string dir = Path.GetDirectoryName(logFile);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    File.WriteAllText(logFile, log.ToString());
                }
            }
        }

        private static void Say(StringBuilder log, string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
            log.AppendLine(line);
        }

        private static void Progress(StringBuilder log, string program, int step, int steps)
        {
            Program.CheckStopped();
            Say(log, "Progress: " + program + " export step " + step + "/" + steps + " percent=" + (100 * step / steps));
        }

        /// <summary>The "--name value" options; a flag without a value reads as "true".</summary>
        private class Options
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public Options(string[] args)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (!args[i].StartsWith("--", StringComparison.Ordinal))
                        continue;
                    string key = args[i].Substring(2);
                    bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal);
                    _values[key] = hasValue ? args[++i] : "true";
                }
            }

            public string Get(string key) => _values.TryGetValue(key, out string value) ? value : null;

            public bool Flag(string key) => _values.TryGetValue(key, out string value) && !value.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The calls of a batch: probesets by samples.</summary>
        private class BatchCalls
        {
            public string[] Samples;
            public List<string> Probesets = new List<string>();
            public List<int[]> Calls = new List<int[]>();
            public List<string[]> Confidences;

            public static BatchCalls Read(string batchFolder, bool confidences = false)
            {
                CallSet set = CallSet.Read(Path.Combine(batchFolder, "AxiomGT1.calls.txt"), Path.Combine(batchFolder, "AxiomGT1.confidences.txt"), null, batchFolder);
                var calls = new BatchCalls { Samples = set.SampleNames, Probesets = set.Probesets.Select(p => p.Id).ToList() };
                var samples = Enumerable.Range(0, set.SampleNames.Length).ToList();
                for (int p = 0; p < calls.Probesets.Count; p++)
                    calls.Calls.Add(samples.Select(s => set.Calls[p, s]).ToArray());
                if (confidences)
                    calls.Confidences = Enumerable.Range(0, calls.Probesets.Count).Select(p => samples.Select(s => Outputs.Format(set.Confidence[p, s])).ToArray()).ToList();
                return calls;
            }
        }

        /// <summary>The IDs of a list file: a header line, then one ID per line.</summary>
        private static HashSet<string> ReadList(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path))
                throw new StandInException("The file \"" + path + "\" does not exist.");
            return new HashSet<string>(File.ReadLines(path).Where(l => !l.StartsWith("#") && l.Trim().Length > 0).Skip(1).Select(l => l.Split('\t')[0].Trim()));
        }

        private static string CallText(int code, string format, bool divider)
        {
            if (format == "call_code")
                return code.ToString(CultureInfo.InvariantCulture);
            string call = code == 0 ? "AA" : code == 1 ? "AB" : code == 2 ? "BB" : null;
            if (call == null)
                return format == "base_call" ? "---" : "NoCall";
            return format == "base_call" && divider ? call[0] + "/" + call[1] : call;
        }

        private static void FormatResult(Options options, StringBuilder log)
        {
            string batch = options.Get("batch-folder") ?? throw new StandInException("No --batch-folder given.");
            bool confidence = options.Flag("export-confidence");
            BatchCalls calls = BatchCalls.Read(batch, confidence);

            HashSet<string> sampleFilter = ReadList(options.Get("sample-filter-file"));
            HashSet<string> snpFilter = ReadList(options.Get("snp-list-file"));
            int[] samples = Enumerable.Range(0, calls.Samples.Length).Where(s => sampleFilter == null || sampleFilter.Contains(calls.Samples[s])).ToArray();
            int[] probesets = Enumerable.Range(0, calls.Probesets.Count).Where(p => snpFilter == null || snpFilter.Contains(calls.Probesets[p])).ToArray();
            string format = options.Get("export-call-format") ?? "call_code";
            // "--enable-divider False" turns the divider off; the flag alone turns it on.
            bool divider = options.Get("enable-divider") == null || options.Flag("enable-divider");
            Progress(log, "apt-format-result", 1, 2);

            string txt = options.Get("export-txt-file");
            string vcf = options.Get("export-vcf-file");
            string plink = options.Get("export-plink-file");
            string plinkT = options.Get("export-plinkt-file");
            if (txt != null)
            {
                var lines = new List<string> { "#%export-call-format=" + format };
                var header = new List<string> { "probeset_id" };
                foreach (int s in samples)
                {
                    header.Add(calls.Samples[s]);
                    if (confidence)
                        header.Add(calls.Samples[s] + "_confidence");
                }
                lines.Add(string.Join("\t", header));
                foreach (int p in probesets)
                {
                    var row = new List<string> { calls.Probesets[p] };
                    foreach (int s in samples)
                    {
                        row.Add(CallText(calls.Calls[p][s], format, divider));
                        if (confidence)
                            row.Add(calls.Confidences[p][s]);
                    }
                    lines.Add(string.Join("\t", row));
                }
                WriteLines(txt, lines);
            }
            else if (vcf != null)
            {
                var lines = new List<string> { "##fileformat=VCFv4.2", "##source=apt-format-result",
                    "#CHROM\tPOS\tID\tREF\tALT\tQUAL\tFILTER\tINFO\tFORMAT\t" + string.Join("\t", samples.Select(s => calls.Samples[s])) };
                foreach (int p in probesets)
                {
                    // This stub writes every probeset with chromosome ".", position 0, REF A and
                    // ALT B, where the real apt-format-result fills chromosome, position and
                    // alleles from an annotation file.
                    lines.Add(".\t0\t" + calls.Probesets[p] + "\tA\tB\t.\tPASS\t.\tGT\t" +
                              string.Join("\t", samples.Select(s => Genotype(calls.Calls[p][s]))));
                }
                WriteLines(vcf, lines);
            }
            else if (plink != null || plinkT != null)
            {
                Dictionary<string, string[]> pedigree = ReadPedigree(options.Get("pedigree-file"));
                string[] Fam(int s) => pedigree != null && pedigree.TryGetValue(calls.Samples[s], out string[] p)
                    ? p
                    : new[] { calls.Samples[s], calls.Samples[s], "0", "0", "0", "-9" };
                if (plink != null)
                {
                    WriteLines(plink + ".map", probesets.Select(p => "0\t" + calls.Probesets[p] + "\t0\t0"));
                    WriteLines(plink + ".ped", samples.Select(s => string.Join("\t", Fam(s)) + "\t" +
                        string.Join("\t", probesets.Select(p => Alleles(calls.Calls[p][s])))));
                }
                else
                {
                    WriteLines(plinkT + ".tped", probesets.Select(p => "0\t" + calls.Probesets[p] + "\t0\t0\t" +
                        string.Join("\t", samples.Select(s => Alleles(calls.Calls[p][s])))));
                    if (pedigree != null)
                        WriteLines(plinkT + ".tfam", samples.Select(s => string.Join("\t", Fam(s))));
                }
            }
            else
            {
                throw new StandInException("No export file given (--export-txt-file, --export-vcf-file, --export-plink-file or --export-plinkt-file).");
            }
            Say(log, "Exported " + probesets.Length + " probesets of " + samples.Length + " samples.");
            Progress(log, "apt-format-result", 2, 2);
        }

        private static string Genotype(int code) => code == 0 ? "0/0" : code == 1 ? "0/1" : code == 2 ? "1/1" : "./.";

        private static string Alleles(int code) => code == 0 ? "A A" : code == 1 ? "A B" : code == 2 ? "B B" : "0 0";

        /// <summary>
        /// The pedigree file the export writes (Sample Filename, Family_ID, Individual_ID,
        /// Father_ID, Mother_ID, Sex, Affection Status): the six PLINK fields by sample.
        /// </summary>
        private static Dictionary<string, string[]> ReadPedigree(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            TextTable table = TextTable.Read(path);
            return table.Rows.Where(r => r.Length >= 7).ToDictionary(r => r[0], r => r.Skip(1).Take(6).ToArray());
        }

        private static void WriteLines(string path, IEnumerable<string> lines)
        {
            Program.CheckStopped();
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
        }

        /// <summary>
        /// The B allele frequency of each probeset in both batches ((AB + 2 BB) / 2 called); a
        /// probeset passes when both batches call it and the frequencies differ by at most
        /// MaxBafDifference.
        /// </summary>
        private static void BatchAlleleConsistency(Options options, StringBuilder log)
        {
            string caseControl = options.Get("batch-folder-casecontrol") ?? throw new StandInException("No --batch-folder-casecontrol given.");
            string caseBatch = options.Get("batch-folder-case") ?? throw new StandInException("No --batch-folder-case given.");
            string outDir = options.Get("output-dir") ?? throw new StandInException("No --output-dir given.");
            HashSet<string> pids = ReadList(options.Get("pid-file"));

            BatchCalls first = BatchCalls.Read(caseControl);
            Progress(log, "ps-bac", 1, 3);
            BatchCalls second = BatchCalls.Read(caseBatch);
            Progress(log, "ps-bac", 2, 3);
            var secondIndex = new Dictionary<string, int>();
            for (int p = 0; p < second.Probesets.Count; p++)
                secondIndex[second.Probesets[p]] = p;

            var rows = new List<string[]>();
            for (int p = 0; p < first.Probesets.Count; p++)
            {
                string id = first.Probesets[p];
                if (pids != null && !pids.Contains(id))
                    continue;
                double baf1 = Baf(first.Calls[p]);
                double baf2 = secondIndex.TryGetValue(id, out int q) ? Baf(second.Calls[q]) : double.NaN;
                bool pass = !double.IsNaN(baf1) && !double.IsNaN(baf2) && Math.Abs(baf1 - baf2) <= MaxBafDifference;
                rows.Add(new[] { id, Outputs.Format(baf1), Outputs.Format(baf2), Outputs.Format(Math.Abs(baf1 - baf2)), pass ? "pass" : "fail" });
            }
            Outputs.Table(Path.Combine(outDir, "BAC_test.txt"),
                new[] { new KeyValuePair<string, string>("batch-folder-casecontrol", caseControl), new KeyValuePair<string, string>("batch-folder-case", caseBatch) },
                new[] { "probeset_id", "BAF_casecontrol", "BAF_case", "BAF_difference", "passBACTest" }, rows);
            Say(log, rows.Count(r => r[4] == "pass") + " of " + rows.Count + " probesets passed.");
            Progress(log, "ps-bac", 3, 3);
        }

        private static double Baf(int[] calls)
        {
            int called = calls.Count(c => c >= 0 && c <= 2);
            return called == 0 ? double.NaN : calls.Where(c => c >= 0 && c <= 2).Sum() / (2.0 * called);
        }

        /// <summary>
        /// The allele translation: the job order named by --arg-file gives the batch, the
        /// translation file (a tab table whose probeset_id column lists the markers it reads,
        /// with an optional Gene column), the result folder and export name. Writes
        /// &lt;export-name&gt;_marker_calls.txt (each sample's call of each marker) and
        /// &lt;export-name&gt;_translation_report.txt (per sample and gene: markers called and
        /// markers with a B allele).
        /// </summary>
        private static void AlleleTranslation(Options options, StringBuilder log)
        {
            string argFile = options.Get("arg-file") ?? throw new StandInException("No --arg-file given.");
            JobOrder job = JobOrder.Load(argFile);
            string batch = job.Require("batch-folder");
            string translationFile = job.Require("translation-file");
            string resultDir = job.Require("result-dir");
            string exportName = job.Require("export-name");
            HashSet<string> markers = ReadList(job.Get("marker-list-file"));
            HashSet<string> sampleFilter = ReadList(job.Get("sample-filter-file"));

            TextTable translation = TextTable.Read(translationFile);
            int idColumn = translation.RequireColumn("probeset_id", translationFile);
            int geneColumn = translation.ColumnIndex("Gene");
            var geneOf = new Dictionary<string, string>();
            foreach (string[] row in translation.Rows)
            {
                if (markers == null || markers.Contains(row[idColumn]))
                    geneOf[row[idColumn]] = geneColumn >= 0 && geneColumn < row.Length ? row[geneColumn] : string.Empty;
            }

            BatchCalls calls = BatchCalls.Read(batch);
            Progress(log, "apt-allele-translation", 1, 2);
            int[] samples = Enumerable.Range(0, calls.Samples.Length).Where(s => sampleFilter == null || sampleFilter.Contains(calls.Samples[s])).ToArray();
            int[] probesets = Enumerable.Range(0, calls.Probesets.Count).Where(p => geneOf.ContainsKey(calls.Probesets[p])).ToArray();

            var markerLines = new List<string> { "sample\tgene\tprobeset_id\tcall" };
            var reportLines = new List<string> { "sample\tgene\tmarkers_called\tmarkers_with_B_allele" };
            foreach (int s in samples)
            {
                foreach (int p in probesets)
                    markerLines.Add(calls.Samples[s] + "\t" + geneOf[calls.Probesets[p]] + "\t" + calls.Probesets[p] + "\t" + CallText(calls.Calls[p][s], "translated", false));
                foreach (var gene in probesets.GroupBy(p => geneOf[calls.Probesets[p]]))
                {
                    int called = gene.Count(p => calls.Calls[p][s] >= 0);
                    int withB = gene.Count(p => calls.Calls[p][s] == 1 || calls.Calls[p][s] == 2);
                    reportLines.Add(calls.Samples[s] + "\t" + gene.Key + "\t" + called + "\t" + withB);
                }
            }
            WriteLines(Path.Combine(resultDir, exportName + "_marker_calls.txt"), markerLines);
            WriteLines(Path.Combine(resultDir, exportName + "_translation_report.txt"), reportLines);
            Say(log, "Translated " + probesets.Length + " markers of " + samples.Length + " samples.");
            Progress(log, "apt-allele-translation", 2, 2);
        }
    }
}
