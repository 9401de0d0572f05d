// Part of the stand-in for the analysis executables (see Program.cs): the advanced plate
// normalization programs — apt-summary-plate-norm, apt-summary-genotype-axiom on the
// normalized signals (summary-input-file) and ps-update.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AptStandIn
{
    internal static class PlateNorm
    {
        /// <summary>
        /// apt-summary-plate-norm: the plate of each sample comes from the plate map (the
        /// genotyping report, its cel_files column and its plate barcode column). A plate with at
        /// least min-plate-samples samples (2 where not given) is normalized; with fewer than two
        /// such plates the program reports "Skipping plate normalization:" and writes nothing.
        /// The probesets of the ps-performance file that the input summary holds are normalized:
        /// for each allele, the log2 signals of a plate's samples are shifted by the difference
        /// between the median of the normalized plates' medians and the plate's median. Writes
        /// &lt;analysis-name&gt;.summary.txt (the normalized signals) and
        /// &lt;analysis-name&gt;.norm.ps (the normalized probesets) into out-dir.
        /// </summary>
        public static void Run(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string summaryFile = job.Require("input-summary-file");
            string plateMapFile = job.Require("plate-map-file");
            string performanceFile = job.Require("ps-performance-file");
            string outDir = job.Require("out-dir");
            string analysisName = job.Get("analysis-name") ?? "PlateNorm";
            int minPlateSamples = (int)job.Number("min-plate-samples", 2);
            // The output folder is made before the inputs are judged, also when the run then skips.
            Directory.CreateDirectory(outDir);

            var summary = TextTable.Read(summaryFile);
            string[] samples = summary.Columns.Skip(1).ToArray();
            var plateMap = TextTable.Read(plateMapFile);
            int celColumn = plateMap.RequireColumn("cel_files", plateMapFile);
            int plateColumn = Array.FindIndex(plateMap.Columns, c => c.EndsWith("plate-barcode", StringComparison.OrdinalIgnoreCase) || c.Equals("plate", StringComparison.OrdinalIgnoreCase));
            if (plateColumn < 0)
            {
                run.Message("Skipping plate normalization: the plate map \"" + plateMapFile + "\" names no plates.");
                return;
            }
            var plateOf = plateMap.Rows.ToDictionary(r => r[celColumn], r => r[plateColumn]);
            var plates = Enumerable.Range(0, samples.Length)
                .GroupBy(s => plateOf.TryGetValue(samples[s], out string plate) ? plate : string.Empty)
                .Where(g => g.Key.Length > 0 && g.Count() >= minPlateSamples)
                .Select(g => g.ToArray()).ToList();
            if (plates.Count < 2)
            {
                run.Message("Skipping plate normalization: fewer than two plates with at least " + minPlateSamples + " samples.");
                return;
            }

            var performance = TextTable.Read(performanceFile);
            int idColumn = performance.RequireColumn("probeset_id", performanceFile);
            var rows = summary.Rows.ToDictionary(r => r[0]);
            var probesets = performance.Rows.Select(r => r[idColumn]).Where(id => rows.ContainsKey(id + "-A") && rows.ContainsKey(id + "-B")).Distinct().ToList();
            if (probesets.Count == 0)
            {
                run.Message("Skipping advanced plate normalization: no probeset of the performance file is in the summary.");
                return;
            }

            run.Stage("normalizing");
            run.Message("Normalizing " + probesets.Count + " probesets over " + plates.Count + " plates.");
            var normalized = new List<string[]>();
            foreach (string id in probesets)
            {
                Program.CheckStopped();
                foreach (string allele in new[] { "-A", "-B" })
                {
                    string[] row = rows[id + allele];
                    double[] log = Enumerable.Range(0, samples.Length).Select(s => Math.Log(Math.Max(TextTable.Number(row[s + 1]), 1), 2)).ToArray();
                    double target = Median(plates.Select(plate => Median(plate.Select(s => log[s]))));
                    var result = (string[])row.Clone();
                    foreach (int[] plate in plates)
                    {
                        double shift = target - Median(plate.Select(s => log[s]));
                        foreach (int s in plate)
                            result[s + 1] = Outputs.Format(Math.Pow(2, log[s] + shift));
                    }
                    normalized.Add(result);
                }
            }

            run.Stage("writing");
            var headers = Outputs.Headers(run, ("analysis-name", analysisName), ("num-plates", plates.Count.ToString()));
            Outputs.Table(Outputs.In(outDir, analysisName + ".summary.txt"), headers, summary.Columns, normalized);
            Outputs.Table(Outputs.In(outDir, analysisName + ".norm.ps"), new KeyValuePair<string, string>[0], new[] { "probeset_id" }, probesets.Select(p => new[] { p }));
        }

        private static double Median(IEnumerable<double> values)
        {
            var sorted = values.OrderBy(v => v).ToList();
            int n = sorted.Count;
            return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2;
        }

        /// <summary>
        /// apt-summary-genotype-axiom on given signals (summary-input-file): the probesets of
        /// probeset-ids are called from the summary's A and B rows with the genotyping rule
        /// (CallSet), and the genotyping tables are written as a genotyping run writes them.
        /// </summary>
        public static void Regenotype(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string summaryFile = job.Require("summary-input-file");
            string outDir = job.Get("out-dir") ?? job.Require("batch-folder");
            string analysisName = job.Get("analysis-name") ?? "AxiomGT1";
            var summary = TextTable.Read(summaryFile);
            var rows = summary.Rows.ToDictionary(r => r[0]);
            string ids = job.LibraryFileOf("probeset-ids");
            var only = ids != null ? new HashSet<string>(TextTable.Read(ids).Rows.Select(r => r[0])) : null;
            var probesets = summary.Rows.Select(r => r[0]).Where(r => r.EndsWith("-A")).Select(r => r.Substring(0, r.Length - 2))
                .Where(id => rows.ContainsKey(id + "-B") && (only == null || only.Contains(id))).ToList();
            if (probesets.Count == 0)
                throw new StandInException("The summary \"" + summaryFile + "\" holds no probeset to genotype.");

            int np = probesets.Count, ns = summary.Columns.Length - 1;
            var set = new CallSet
            {
                Probesets = probesets.Select(id => new Design.Probeset { Id = id }).ToList(),
                Cels = Enumerable.Range(0, ns).Select(s => new CelFile()).ToList(),
                SampleNames = summary.Columns.Skip(1).ToArray(),
                A = new double[np, ns],
                B = new double[np, ns]
            };
            for (int p = 0; p < np; p++)
            {
                for (int s = 0; s < ns; s++)
                {
                    set.A[p, s] = TextTable.Number(rows[probesets[p] + "-A"][s + 1]);
                    set.B[p, s] = TextTable.Number(rows[probesets[p] + "-B"][s + 1]);
                }
            }
            run.Message("Genotyping " + np + " probesets of " + ns + " samples from \"" + Path.GetFileName(summaryFile) + "\" as " + analysisName + ".");
            set.CallSignals(SpecialSnps.Read(job), job.Number("confidence-threshold", 0.15));
            Genotyping.Write(run, set, outDir, analysisName);
        }

        /// <summary>
        /// ps-update: the rows of the probesets of probeset-ids in the supplemental results
        /// (supplemental-gt-dir, supplemental-analysis-name: calls, confidences, summary,
        /// posteriors, or its genotype matrix where it wrote no tables; supplemental-metrics-file)
        /// replace those of the main results (main-gt-dir, main-analysis-name; main-metrics-file),
        /// and their records in the batch's genotype matrix.
        /// </summary>
        public static void Update(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string mainDir = job.Require("main-gt-dir");
            string mainName = job.Get("main-analysis-name") ?? "AxiomGT1";
            string suppDir = job.Require("supplemental-gt-dir");
            string suppName = job.Require("supplemental-analysis-name");
            string idsFile = job.Require("probeset-ids");
            var ids = new HashSet<string>(TextTable.Read(idsFile).Rows.Select(r => r[0]));

            run.Stage("updating");
            foreach (string name in new[] { "calls.txt", "confidences.txt", "summary.txt", "snp-posteriors.txt" })
            {
                string target = Outputs.In(mainDir, mainName + "." + name);
                string from = Outputs.In(suppDir, suppName + "." + name);
                if (File.Exists(target) && File.Exists(from))
                    Replace(target, from, id => ids.Contains(name == "summary.txt" && id.Length > 2 ? id.Substring(0, id.Length - 2) : id));
            }
            string mainMetrics = job.Get("main-metrics-file"), suppMetrics = job.Get("supplemental-metrics-file");
            if (!string.IsNullOrEmpty(mainMetrics) && File.Exists(mainMetrics) && !string.IsNullOrEmpty(suppMetrics) && File.Exists(suppMetrics))
                Replace(mainMetrics, suppMetrics, ids.Contains);

            run.Stage("updating-genotypes");
            var set = CallSet.TryRead(Outputs.In(suppDir, suppName + ".calls.txt"), Outputs.In(suppDir, suppName + ".confidences.txt"),
                Outputs.In(suppDir, suppName + ".summary.txt"), suppDir);
            if (File.Exists(Path.Combine(mainDir, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin")) && set != null)
                Blob.SetRecords(mainDir, set, ids);
            run.Message("Updated " + ids.Count + " probesets of " + mainName + " with the " + suppName + " results.");
        }

        /// <summary>Replaces the rows of the target table whose id is chosen by those of the source, column by column name.</summary>
        private static void Replace(string target, string source, Func<string, bool> chosen)
        {
            var main = TextTable.Read(target);
            var supp = TextTable.Read(source);
            int[] map = main.Columns.Select(c => supp.ColumnIndex(c)).ToArray();
            var newRows = supp.Rows.Where(r => chosen(r[0])).ToDictionary(r => r[0]);
            Outputs.Table(target, main.Headers, main.Columns, main.Rows.Select(r =>
                newRows.TryGetValue(r[0], out var n) ? map.Select((i, c) => i >= 0 && i < n.Length ? n[i] : r[c]).ToArray() : r));
        }
    }

    internal static partial class Blob
    {
        /// <summary>
        /// Sets the records (call byte, confidence, A and B signal) of the given probesets in the
        /// batch's genotype matrix to those of the set, sample by sample name.
        /// </summary>
        public static void SetRecords(string batchFolder, CallSet set, HashSet<string> probesets)
        {
            string bin = Path.Combine(batchFolder, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin");
            string index = Path.Combine(batchFolder, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.index.txt");
            var (table, alleles, names) = ReadIndex(index);
            int sampleSize = 5 + 4 * alleles;
            var rowOf = Enumerable.Range(0, set.Probesets.Count).ToDictionary(p => set.Probesets[p].Id);
            var columnOf = Enumerable.Range(0, set.SampleNames.Length).ToDictionary(s => set.SampleNames[s]);
            using (var stream = new FileStream(bin, FileMode.Open, FileAccess.ReadWrite))
            using (var writer = new BinaryWriter(stream))
            {
                foreach (var row in table.Rows)
                {
                    if (!probesets.Contains(row[0]) || !rowOf.TryGetValue(row[0], out int p))
                        continue;
                    long offset = long.Parse(row[2]);
                    for (int column = 0; column < names.Length; column++)
                    {
                        if (!columnOf.TryGetValue(names[column], out int s))
                            continue;
                        stream.Position = offset + (long)column * sampleSize;
                        int call = set.Calls[p, s];
                        writer.Write((byte)(call == CallSet.AA ? 6 : call == CallSet.AB ? 8 : call == CallSet.BB ? 7 : 11));
                        writer.Write((float)set.Confidence[p, s]);
                        writer.Write((float)set.A[p, s]);
                        writer.Write((float)set.B[p, s]);
                    }
                }
            }
        }
    }
}
