// Part of the stand-in for the analysis executables (see Program.cs): apt-genotype-axiom and
// apt-summary-genotype-axiom (signature SNP, QC and full genotyping, summary only) and
// apt-geno-qc-axiom (dish QC).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AptStandIn
{
    /// <summary>The calls of one run: per probeset and sample the allele signals, call and confidence.</summary>
    internal class CallSet
    {
        public const int AA = 0, AB = 1, BB = 2, NoCall = -1;

        public List<CelFile> Cels;
        public List<Design.Probeset> Probesets;
        public double[,] A, B, Confidence;
        public int[,] Calls;
        public string[] Gender;

        /// <summary>
        /// Calls every probeset of every sample from its A and B signals: the contrast
        /// (A - B) / (A + B) lies near 1 for AA, 0 for AB and -1 for BB; the confidence is half the
        /// distance to the nearest of those, and a call whose confidence is above the threshold is
        /// a no-call. Males get no AB call on chrX: such a call becomes a no-call.
        /// </summary>
        public static CallSet Call(Run run, List<CelFile> cels, Design design, SpecialSnps special, double threshold)
        {
            var set = new CallSet { Cels = cels, Probesets = design.Genotyping.ToList() };
            int np = set.Probesets.Count, ns = cels.Count;
            set.A = new double[np, ns];
            set.B = new double[np, ns];
            for (int p = 0; p < np; p++)
            {
                for (int s = 0; s < ns; s++)
                {
                    set.A[p, s] = cels[s].Mean(set.Probesets[p].Atoms[0]);
                    set.B[p, s] = cels[s].Mean(set.Probesets[p].Atoms[1]);
                }
            }
            set.CallSignals(special, threshold);
            return set;
        }

        /// <summary>Calls every probeset of every sample from the A and B signals of the set (the rule of Call).</summary>
        public void CallSignals(SpecialSnps special, double threshold)
        {
            var set = this;
            int np = set.Probesets.Count, ns = set.A.GetLength(1);
            set.Confidence = new double[np, ns];
            set.Calls = new int[np, ns];
            for (int p = 0; p < np; p++)
            {
                Program.CheckStopped();
                for (int s = 0; s < ns; s++)
                {
                    double a = set.A[p, s], b = set.B[p, s];
                    double contrast = a + b > 0 ? (a - b) / (a + b) : 0;
                    int call = contrast > 0.5 ? AA : contrast < -0.5 ? BB : AB;
                    double centre = call == AA ? 1 : call == BB ? -1 : 0;
                    double confidence = Math.Abs(contrast - centre) / 2;
                    set.Confidence[p, s] = confidence;
                    set.Calls[p, s] = confidence > threshold ? NoCall : call;
                }
            }

            // Sex: a sample with a heterozygous call on chrX is female, one without is male; with
            // no chrX probeset the sex is unknown.
            set.Gender = new string[ns];
            var xRows = Enumerable.Range(0, np).Where(p => special.IsX(set.Probesets[p].Id)).ToList();
            for (int s = 0; s < ns; s++)
            {
                set.Gender[s] = xRows.Count == 0 ? "unknown" : xRows.Any(p => set.Calls[p, s] == AB) ? "female" : "male";
                if (set.Gender[s] == "male")
                {
                    foreach (int p in xRows)
                    {
                        if (set.Calls[p, s] == AB)
                            set.Calls[p, s] = NoCall;
                    }
                }
            }
        }

        public double CallRate(int s) => 100.0 * Enumerable.Range(0, Probesets.Count).Count(p => Calls[p, s] != NoCall) / Probesets.Count;

        public double HetRate(int s)
        {
            int called = Enumerable.Range(0, Probesets.Count).Count(p => Calls[p, s] != NoCall);
            return called == 0 ? 0 : 100.0 * Enumerable.Range(0, Probesets.Count).Count(p => Calls[p, s] == AB) / called;
        }

        /// <summary>
        /// The calls of a run: from the calls table where it exists, else from the genotype
        /// matrix in the batch folder (a genotyping run with table-output=false writes no tables;
        /// the matrix holds the calls, confidences and signals). Null when neither exists.
        /// </summary>
        public static CallSet TryRead(string callsFile, string confidencesFile, string summaryFile, string batchFolder)
        {
            if (callsFile != null && File.Exists(callsFile))
                return Load(callsFile, confidencesFile, summaryFile);
            return string.IsNullOrEmpty(batchFolder) ? null : Blob.Read(batchFolder);
        }

        public static CallSet Read(string callsFile, string confidencesFile, string summaryFile, string batchFolder) =>
            TryRead(callsFile, confidencesFile, summaryFile, batchFolder) ?? throw new StandInException("The genotype calls \"" + callsFile + "\" do not exist.");

        /// <summary>Reads back the calls, confidences and (where given) the summary signals that a run wrote.</summary>
        public static CallSet Load(string callsFile, string confidencesFile, string summaryFile)
        {
            var calls = TextTable.Read(callsFile);
            var set = new CallSet();
            int np = calls.Rows.Count, ns = calls.Columns.Length - 1;
            set.Probesets = calls.Rows.Select(r => new Design.Probeset { Id = r[0] }).ToList();
            set.Cels = calls.Columns.Skip(1).Select(c => new CelFile()).ToList();
            set.SampleNames = calls.Columns.Skip(1).ToArray();
            set.Calls = new int[np, ns];
            set.Confidence = new double[np, ns];
            set.A = new double[np, ns];
            set.B = new double[np, ns];
            for (int p = 0; p < np; p++)
                for (int s = 0; s < ns; s++)
                    set.Calls[p, s] = int.Parse(calls.Rows[p][s + 1]);
            if (confidencesFile != null && File.Exists(confidencesFile))
            {
                var conf = TextTable.Read(confidencesFile);
                for (int p = 0; p < np && p < conf.Rows.Count; p++)
                    for (int s = 0; s < ns; s++)
                        set.Confidence[p, s] = TextTable.Number(conf.Rows[p][s + 1]);
            }
            if (summaryFile != null && File.Exists(summaryFile))
            {
                var summary = TextTable.Read(summaryFile);
                var rows = summary.Rows.ToDictionary(r => r[0], r => r);
                for (int p = 0; p < np; p++)
                {
                    if (rows.TryGetValue(set.Probesets[p].Id + "-A", out var a) && rows.TryGetValue(set.Probesets[p].Id + "-B", out var b))
                    {
                        for (int s = 0; s < ns; s++)
                        {
                            set.A[p, s] = TextTable.Number(a[s + 1]);
                            set.B[p, s] = TextTable.Number(b[s + 1]);
                        }
                    }
                }
            }
            return set;
        }

        /// <summary>The sample names as the tables name them (the CEL file name).</summary>
        public string[] SampleNames;

        public string SampleName(int s) => SampleNames != null ? SampleNames[s] : Cels[s].Name;

        /// <summary>
        /// The cluster model of a probeset in the snp-posteriors form: for BB, AB and AA the mean
        /// and variance of log2(A/B), the number of samples (twice), the mean and variance of the
        /// mean log2 signal and the covariance. A cluster without samples gets the usual
        /// prior (x at -2, 0 or 2, y at 10, variance 0.1).
        /// </summary>
        public string[] Posterior(int p)
        {
            var row = new List<string> { Probesets[p].Id };
            foreach (int call in new[] { BB, AB, AA })
            {
                var members = Enumerable.Range(0, Calls.GetLength(1)).Where(s => Calls[p, s] == call).ToList();
                var xs = members.Select(s => Log2(A[p, s]) - Log2(B[p, s])).ToList();
                var ys = members.Select(s => (Log2(A[p, s]) + Log2(B[p, s])) / 2).ToList();
                double prior = call == BB ? -2 : call == AB ? 0 : 2;
                double mx = xs.Count > 0 ? xs.Average() : prior, my = ys.Count > 0 ? ys.Average() : 10;
                double vx = xs.Count > 1 ? xs.Sum(x => (x - mx) * (x - mx)) / (xs.Count - 1) : 0.1;
                double vy = ys.Count > 1 ? ys.Sum(y => (y - my) * (y - my)) / (ys.Count - 1) : 0.1;
                double cov = xs.Count > 1 ? xs.Zip(ys, (x, y) => (x - mx) * (y - my)).Sum() / (xs.Count - 1) : 0;
                row.Add(string.Join(",", new[] { mx, vx, members.Count, members.Count, my, vy, cov }.Select(Outputs.Format)));
            }
            return row.ToArray();
        }

        private static double Log2(double v) => Math.Log(Math.Max(v, 1), 2);
    }

    internal static class Genotyping
    {
        public static void Run(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(5);
            string outDir = job.Get("out-dir") ?? job.Get("output-dir") ?? job.Require("batch-folder");
            string analysisName = job.Get("analysis-name") ?? "AxiomGT1";
            var celPaths = job.CelFiles();

            run.Stage("reading-design");
            var design = Design.Read(job);
            var special = SpecialSnps.Read(job);
            run.Stage("reading-cels");
            var cels = CelFile.ReadAll(run, celPaths);

            run.Stage("genotyping");
            run.Message("Genotyping " + design.Genotyping.Count() + " probesets of " + cels.Count + " samples as " + analysisName + ".");
            var set = CallSet.Call(run, cels, design, special, job.Number("confidence-threshold", 0.15));
            Write(run, set, outDir, analysisName);
        }

        /// <summary>
        /// Writes the tables of a genotyping run (report, calls, confidences, summary, posteriors)
        /// into the output folder and the genotype matrix into the batch folder.
        /// </summary>
        public static void Write(Run run, CallSet set, string outDir, string analysisName)
        {
            JobOrder job = run.Job;
            var cels = set.Cels;
            int np = set.Probesets.Count, ns = cels.Count;
            var headers = Outputs.Headers(run, ("analysis-name", analysisName), ("num-probesets", np.ToString()), ("num-samples", ns.ToString()));
            // The job's SNP list and prior model (given for the genotyping node or for no node),
            // under the keys that the Summary reads.
            foreach (var (option, value) in new[] { ("probeset-ids", job.Get("probeset-ids")),
                ("genotyping-node:snp-priors-input-file", job.Get("genotyping-node:snp-priors-input-file") ?? job.Get(":snp-priors-input-file")) })
                if (!string.IsNullOrEmpty(value))
                    headers.Add(new KeyValuePair<string, string>("zensaro-algorithm-param-apt-opt-" + option, value));
            var sampleColumns = new[] { "probeset_id" }.Concat(Enumerable.Range(0, ns).Select(set.SampleName)).ToList();

            run.Stage("writing-tables");
            // The plate barcode and well of each CEL file's header follow the sample's rates.
            var headerColumns = cels.SelectMany(c => c.Parameters.Keys)
                .Where(k => k.EndsWith("-plate-barcode", StringComparison.OrdinalIgnoreCase) || k.EndsWith("-plate-peg-wellposition", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Outputs.Table(Outputs.In(outDir, analysisName + ".report.txt"), headers,
                new[] { "cel_files", "computed_sex", "call_rate", "total_call_rate", "het_rate", "total_het_rate", "hom_rate", "total_hom_rate" }.Concat(headerColumns),
                Enumerable.Range(0, ns).Select(s => new[]
                {
                    set.SampleName(s), set.Gender[s], Outputs.Format(set.CallRate(s)), Outputs.Format(set.CallRate(s)),
                    Outputs.Format(set.HetRate(s)), Outputs.Format(set.HetRate(s)),
                    Outputs.Format(100 - set.HetRate(s)), Outputs.Format(100 - set.HetRate(s))
                }.Concat(headerColumns.Select(k => cels[s].Parameters.TryGetValue(k, out string v) ? v : string.Empty))));

            bool summaryOnly = job.Flag("summary-only") || (job.Get("genotyping-node:enabled") ?? string.Empty).Equals("false", StringComparison.OrdinalIgnoreCase);
            if (!summaryOnly && job.Flag("table-output", true))
            {
                Outputs.Table(Outputs.In(outDir, analysisName + ".calls.txt"), headers, sampleColumns,
                    Enumerable.Range(0, np).Select(p => new[] { set.Probesets[p].Id }.Concat(Enumerable.Range(0, ns).Select(s => set.Calls[p, s].ToString()))));
                Outputs.Table(Outputs.In(outDir, analysisName + ".confidences.txt"), headers, sampleColumns,
                    Enumerable.Range(0, np).Select(p => new[] { set.Probesets[p].Id }.Concat(Enumerable.Range(0, ns).Select(s => Outputs.Format(set.Confidence[p, s])))));
            }
            Outputs.Table(Outputs.In(outDir, analysisName + ".summary.txt"), headers, sampleColumns,
                Enumerable.Range(0, np).SelectMany(p => new[]
                {
                    new[] { set.Probesets[p].Id + "-A" }.Concat(Enumerable.Range(0, ns).Select(s => Outputs.Format(set.A[p, s]))),
                    new[] { set.Probesets[p].Id + "-B" }.Concat(Enumerable.Range(0, ns).Select(s => Outputs.Format(set.B[p, s])))
                }));

            if (!summaryOnly)
            {
                string posteriors = job.Get("snp-posteriors-output-file");
                if (string.IsNullOrEmpty(posteriors) || !Path.IsPathRooted(posteriors))
                    posteriors = Outputs.In(outDir, analysisName + ".snp-posteriors.txt");
                Outputs.Table(posteriors, headers, new[] { "id", "BB", "AB", "AA", "CV" },
                    Enumerable.Range(0, np).Select(p => set.Posterior(p).Concat(new[] { "0,0,0,0,0,0,0" })));
            }

            run.Stage("writing-genotypes");
            string batchFolder = job.Get("batch-folder");
            if (!summaryOnly && !string.IsNullOrEmpty(batchFolder))
            {
                Blob.Write(batchFolder, set);
            }
            run.Message("Genotyped " + ns + " samples; average call rate " + Outputs.Format(Enumerable.Range(0, ns).Average(s => set.CallRate(s))) + ".");
        }
    }

    /// <summary>
    /// The genotype matrix that the viewer reads (All_genotypes_by_snps.CHP.bin and its index,
    /// format 3.0): per probeset and sample the call byte (6 AA, 8 AB, 7 BB, 11 no call), the
    /// confidence and the A and B signals. Written into the batch folder, from where the workflow
    /// moves it into AxiomAnalysisSuiteData.
    /// </summary>
    internal static partial class Blob
    {
        public static void Write(string batchFolder, CallSet set)
        {
            int np = set.Probesets.Count, ns = set.Calls.GetLength(1);
            var index = new List<string>
            {
                "#%num-probesets=" + np, "#%num-samples=" + ns, "#%is-little-endian=" + BitConverter.IsLittleEndian,
                "#%max-alleles=2", "#%format-version=3.0", "#%field-1=Call:byte", "#%field-2=Confidence:float32",
                "#%field-3=AAlleleSignal:float32", "#%field-4=BAlleleSignal:float32"
            };
            for (int s = 0; s < ns; s++)
                index.Add("#%cel-name-" + (s + 1) + "=" + set.SampleName(s));
            index.Add("probesetid\trowindex\toffset");
            using (var bytes = new MemoryStream())
            using (var writer = new BinaryWriter(bytes))
            {
                for (int p = 0; p < np; p++)
                {
                    index.Add(set.Probesets[p].Id + "\t" + p + "\t" + writer.BaseStream.Position);
                    for (int s = 0; s < ns; s++)
                    {
                        int call = set.Calls[p, s];
                        writer.Write((byte)(call == CallSet.AA ? 6 : call == CallSet.AB ? 8 : call == CallSet.BB ? 7 : 11));
                        writer.Write((float)set.Confidence[p, s]);
                        writer.Write((float)set.A[p, s]);
                        writer.Write((float)set.B[p, s]);
                    }
                }
                writer.Flush();
                Outputs.WriteBytes(Path.Combine(batchFolder, "All_genotypes_by_snps.CHP.bin"), bytes.ToArray());
            }
            Outputs.Write(Path.Combine(batchFolder, "All_genotypes_by_snps.CHP.index.txt"), w => index.ForEach(w.WriteLine));
            // The workflow moves both into AxiomAnalysisSuiteData (WorkflowHelper.MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder).
            Outputs.WriteMoved(Path.Combine(batchFolder, "All_genotypes_by_snps.CHP.bin"), "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin");
            Outputs.WriteMoved(Path.Combine(batchFolder, "All_genotypes_by_snps.CHP.index.txt"), "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.index.txt");
        }
    }

    internal static partial class Blob
    {
        /// <summary>
        /// Reads the genotype matrix of a batch folder (where the workflow moved it, else where the
        /// genotyping wrote it): calls, confidences and A and B signals. Null when it has none.
        /// </summary>
        public static CallSet Read(string batchFolder)
        {
            string name = new[] { "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP", "All_genotypes_by_snps.CHP" }
                .Select(n => Path.Combine(batchFolder, n)).FirstOrDefault(n => File.Exists(n + ".index.txt") && File.Exists(n + ".bin"));
            if (name == null)
                return null;
            var (table, alleles, names) = ReadIndex(name + ".index.txt");
            int np = table.Rows.Count, ns = names.Length;
            var set = new CallSet
            {
                Probesets = table.Rows.Select(r => new Design.Probeset { Id = r[0] }).ToList(),
                Cels = names.Select(n => new CelFile()).ToList(),
                SampleNames = names,
                Calls = new int[np, ns], Confidence = new double[np, ns], A = new double[np, ns], B = new double[np, ns]
            };
            using (var reader = new BinaryReader(File.OpenRead(name + ".bin")))
            {
                for (int p = 0; p < np; p++)
                {
                    reader.BaseStream.Position = long.Parse(table.Rows[p][2]);
                    for (int s = 0; s < ns; s++)
                    {
                        byte call = reader.ReadByte();
                        set.Calls[p, s] = call == 6 ? CallSet.AA : call == 8 ? CallSet.AB : call == 7 ? CallSet.BB : CallSet.NoCall;
                        set.Confidence[p, s] = reader.ReadSingle();
                        set.A[p, s] = reader.ReadSingle();
                        set.B[p, s] = reader.ReadSingle();
                        for (int a = 2; a < alleles; a++)
                            reader.ReadSingle();
                    }
                }
            }
            return set;
        }

        /// <summary>The index of a genotype matrix: its rows (probesetid, rowindex, offset), the
        /// number of alleles of each record and the CEL names in column order.</summary>
        private static (TextTable Table, int Alleles, string[] Names) ReadIndex(string index)
        {
            var table = TextTable.Read(index);
            return (table, int.Parse(table.Headers.First(h => h.Key == "max-alleles").Value),
                table.Headers.Where(h => h.Key.StartsWith("cel-name-")).OrderBy(h => int.Parse(h.Key.Substring("cel-name-".Length))).Select(h => h.Value).ToArray());
        }

        /// <summary>
        /// Sets the call byte of the given samples of the given probesets in the batch's genotype
        /// matrix (AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin and its index).
        /// </summary>
        public static void SetCalls(string batchFolder, Dictionary<string, List<int>> samplesByProbeset, byte callCode)
        {
            string bin = Path.Combine(batchFolder, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin");
            string index = Path.Combine(batchFolder, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.index.txt");
            if (!File.Exists(bin) || !File.Exists(index))
                throw new StandInException("The genotype matrix of the batch \"" + batchFolder + "\" was not found.");
            var (table, alleles, _) = ReadIndex(index);
            int sampleSize = 5 + 4 * alleles;
            using (var stream = new FileStream(bin, FileMode.Open, FileAccess.ReadWrite))
            {
                foreach (var row in table.Rows)
                {
                    if (!samplesByProbeset.TryGetValue(row[0], out var samples))
                        continue;
                    long offset = long.Parse(row[2]);
                    foreach (int s in samples)
                    {
                        stream.Position = offset + (long)s * sampleSize;
                        stream.WriteByte(callCode);
                    }
                }
            }
        }
    }

    internal static class GenoQc
    {
        /// <summary>
        /// Dish QC: per sample the mean contrast |AT - GC| / (AT + GC) of the non-polymorphic
        /// dish QC probesets (the genotyping probesets where the design has none): near 1 where
        /// the channels separate well, near 0 where they do not. Written as axiom_dishqc_DQC, with
        /// the mean raw intensity and the sex by the QC genotyping's rule (CallSet.Call) as
        /// qc_computed_sex, the column that a genotyping of an imported batch counts.
        /// </summary>
        public static void Run(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            string outFile = job.Get("out-file") ?? Outputs.In(job.Require("out-dir"), "Geno-qcResults.txt");
            run.Stage("reading-design");
            var design = Design.Read(job);
            run.Stage("reading-cels");
            var cels = CelFile.ReadAll(run, job.CelFiles());
            run.Stage("dish-qc");
            var probesets = design.DishQc.Any() ? design.DishQc.ToList() : design.Genotyping.ToList();
            var sexes = CallSet.Call(run, cels, design, SpecialSnps.Read(job), job.Number("confidence-threshold", 0.15)).Gender;
            Outputs.Table(outFile, Outputs.Headers(run), new[] { "cel_files", "axiom_dishqc_DQC", "raw_intensity_mean", "qc_computed_sex" },
                cels.Select((c, s) => new[]
                {
                    c.Name,
                    Outputs.Format(probesets.Average(p =>
                    {
                        double a = c.Mean(p.Atoms[0]), b = c.Mean(p.Atoms[1]);
                        return a + b > 0 ? Math.Abs(a - b) / (a + b) : 0;
                    })),
                    Outputs.Format(c.Intensities.Length == 0 ? 0 : c.Intensities.Average(i => (double)i)), sexes[s]
                }));
            run.Message("Dish QC done for " + cels.Count + " samples.");
        }
    }
}
