// Part of the stand-in for the analysis executables (see Program.cs): ps-metrics,
// ps-classification, ps-classification-supplemental and otv-caller (ps-update: PlateNorm.cs).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AptStandIn
{
    /// <summary>
    /// Computes probeset metrics, conversion-type classes and off-target-variant calls from the
    /// genotyping calls, the cluster posteriors and earlier metric tables, as the SNP quality
    /// programs do, but each value is a simple function of those tables rather than the programs'
    /// own cluster fitting. RunMetrics writes the metrics table that RunClassification reads
    /// through Classify. RunSupplemental classifies again, with the same Classify, the rows of a
    /// performance table that lie outside Recommended. RunOtvCaller flags low-signal samples and
    /// can write call code 12 through Blob.SetCalls.
    /// </summary>
    internal static class SnpQc
    {
        private static readonly string[] MetricColumns =
        {
            "probeset_id", "CR", "FLD", "HomFLD", "HetSO", "HomRO", "nMinorAllele", "Nclus", "n_AA", "n_AB", "n_BB", "n_NC", "hemizygous"
        };

        /// <summary>The cluster means (x = log2 A/B, y = mean log2 signal) and variances of a posteriors row.</summary>
        private class Clusters
        {
            public double[] Mx = new double[3], Vx = new double[3], My = new double[3];
            public int[] N = new int[3];

            /// <summary>Clusters in the file order BB, AB, AA.</summary>
            public static Dictionary<string, Clusters> Read(string path)
            {
                var table = TextTable.Read(path);
                var result = new Dictionary<string, Clusters>();
                foreach (var row in table.Rows)
                {
                    var c = new Clusters();
                    for (int k = 0; k < 3 && k + 1 < row.Length; k++)
                    {
                        double[] v = row[k + 1].Split(',').Select(TextTable.Number).ToArray();
                        c.Mx[k] = v[0];
                        c.Vx[k] = v[1];
                        c.N[k] = (int)v[2];
                        c.My[k] = v[4];
                    }
                    result[row[0]] = c;
                }
                return result;
            }
        }

        private static string BatchFile(JobOrder job, string name)
        {
            string folder = job.Get("batch-folder");
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, name);
        }

        /// <summary>
        /// Per probeset, from the genotyping calls (batch folder AxiomGT1.calls.txt, else its genotype
        /// matrix) and the cluster
        /// model (posterior-file): call rate, cluster separations (FLD between the heterozygous and
        /// the homozygous clusters, HomFLD between the homozygous ones, in units of the cluster
        /// spread), HetSO (the heterozygous cluster's height over the homozygous ones), HomRO (the
        /// homozygous clusters' distance from 0), minor allele count, cluster and genotype counts.
        /// </summary>
        public static void RunMetrics(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string posteriorsFile = job.Require("posterior-file");
            var clusters = Clusters.Read(posteriorsFile);
            string callsFile = job.Get("call-file") ?? BatchFile(job, "AxiomGT1.calls.txt");
            // Else the calls of the run that wrote the posteriors (<name>.snp-posteriors.txt beside <name>.calls.txt).
            if ((callsFile == null || !File.Exists(callsFile)) && posteriorsFile.EndsWith(".snp-posteriors.txt"))
                callsFile = posteriorsFile.Substring(0, posteriorsFile.Length - ".snp-posteriors.txt".Length) + ".calls.txt";
            var calls = CallSet.Read(callsFile, null, null, job.Get("batch-folder"));
            var special = SpecialSnps.Read(job);
            run.Stage("metrics");
            var rows = new List<string[]>();
            int ns = calls.SampleNames.Length;
            for (int p = 0; p < calls.Probesets.Count; p++)
            {
                string id = calls.Probesets[p].Id;
                int[] n = new int[4];
                for (int s = 0; s < ns; s++)
                {
                    int call = calls.Calls[p, s];
                    n[call == CallSet.NoCall ? 3 : call]++;
                }
                clusters.TryGetValue(id, out Clusters c);
                double fld = double.NaN, homFld = double.NaN, hetSo = double.NaN, homRo = double.NaN;
                if (c != null)
                {
                    // c index: 0 BB, 1 AB, 2 AA
                    if (n[CallSet.AB] > 0 && (n[CallSet.AA] > 0 || n[CallSet.BB] > 0))
                    {
                        double spread = Math.Sqrt(Math.Max(c.Vx[1], 0.01));
                        var gaps = new List<double>();
                        if (n[CallSet.AA] > 0) gaps.Add(Math.Abs(c.Mx[2] - c.Mx[1]));
                        if (n[CallSet.BB] > 0) gaps.Add(Math.Abs(c.Mx[1] - c.Mx[0]));
                        fld = gaps.Min() / spread;
                        double homY = n[CallSet.AA] > 0 && n[CallSet.BB] > 0 ? (c.My[0] + c.My[2]) / 2 : n[CallSet.AA] > 0 ? c.My[2] : c.My[0];
                        hetSo = c.My[1] - homY;
                    }
                    if (n[CallSet.AA] > 0 && n[CallSet.BB] > 0)
                        homFld = Math.Abs(c.Mx[2] - c.Mx[0]) / Math.Sqrt(Math.Max((c.Vx[0] + c.Vx[2]) / 2, 0.01));
                    var homs = new List<double>();
                    if (n[CallSet.AA] > 0) homs.Add(c.Mx[2]);
                    if (n[CallSet.BB] > 0) homs.Add(-c.Mx[0]);
                    if (homs.Count > 0) homRo = homs.Min();
                }
                int minor = Math.Min(2 * n[CallSet.AA] + n[CallSet.AB], 2 * n[CallSet.BB] + n[CallSet.AB]);
                int nclus = n.Take(3).Count(k => k > 0);
                rows.Add(new[]
                {
                    id, Outputs.Format(100.0 * (ns - n[3]) / ns), Outputs.Format(fld), Outputs.Format(homFld), Outputs.Format(hetSo),
                    Outputs.Format(homRo), minor.ToString(), nclus.ToString(), n[0].ToString(), n[1].ToString(), n[2].ToString(), n[3].ToString(),
                    special.IsX(id) || special.IsY(id) ? "1" : "0"
                });
            }
            run.Stage("writing");
            string metricsFile = job.Require("metrics-file");
            Outputs.Table(metricsFile, Outputs.Headers(run), MetricColumns, rows);
            string multi = job.Get("multi-metrics-file");
            if (!string.IsNullOrEmpty(multi) && job.Flag("use-multi-allele"))
                Outputs.Table(multi, Outputs.Headers(run), MetricColumns, new List<string[]>());
            run.Message("Computed metrics of " + rows.Count + " probesets.");
        }

        /// <summary>
        /// Sorts each probeset into a conversion type from its metrics and the cutoffs of the job
        /// (cr-cutoff 97, fld-cutoff 3.6, het-so-cutoff -0.1, hom-ro-cutoff 0.3, min minor allele
        /// count num-minor-allele-cutoff 2 where not given): CallRateBelowThreshold, then
        /// OffTargetVariant (a homozygous cluster far off its side), PolyHighResolution (three
        /// clean clusters or two with the minor homozygote missing: NoMinorHom),
        /// MonoHighResolution (one cluster), Other.
        /// </summary>
        public static void RunClassification(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string metricsFile = job.Require("metrics-file");
            var metrics = TextTable.Read(metricsFile);
            string outDir = job.Require("output-dir");
            run.Stage("classification");
            var rows = Classify(job, metrics);
            run.Stage("writing");
            WritePerformance(run, outDir, "Ps.performance.txt", metrics, rows);
            run.Message("Classified " + rows.Count + " probesets.");
        }

        private static List<(string[] Row, string Type)> Classify(JobOrder job, TextTable metrics)
        {
            double crCut = job.Number("cr-cutoff", 97), fldCut = job.Number("fld-cutoff", 3.6), hetSoCut = job.Number("het-so-cutoff", -0.1);
            double homRoCut = job.Number("hom-ro-cutoff", job.Number("hom-ro-2-cutoff", 0.3)), minorCut = job.Number("num-minor-allele-cutoff", 2);
            int col(string name) => metrics.RequireColumn(name, "metrics");
            int cr = col("CR"), fld = col("FLD"), hetSo = col("HetSO"), homRo = col("HomRO"), minor = col("nMinorAllele"), nclus = col("Nclus");
            int nAB = col("n_AB");
            var result = new List<(string[], string)>();
            foreach (var row in metrics.Rows)
            {
                double vCr = TextTable.Number(row[cr]), vFld = TextTable.Number(row[fld]), vHetSo = TextTable.Number(row[hetSo]);
                double vHomRo = TextTable.Number(row[homRo]), vMinor = TextTable.Number(row[minor]), vNclus = TextTable.Number(row[nclus]);
                string type;
                if (vCr < crCut)
                    type = "CallRateBelowThreshold";
                else if (!double.IsNaN(vHomRo) && vHomRo < -homRoCut)
                    type = "OffTargetVariant";
                else if (vNclus <= 1)
                    type = "MonoHighResolution";
                else if ((double.IsNaN(vFld) || vFld >= fldCut) && (double.IsNaN(vHetSo) || vHetSo >= hetSoCut) && (double.IsNaN(vHomRo) || vHomRo >= homRoCut))
                    type = vNclus >= 3 ? "PolyHighResolution" : TextTable.Number(row[nAB]) > 0 ? (vMinor >= minorCut ? "NoMinorHom" : "MonoHighResolution") : "Other";
                else
                    type = "Other";
                result.Add((row, type));
            }
            return result;
        }

        private static readonly string[] Recommended = { "PolyHighResolution", "NoMinorHom", "MonoHighResolution", "Hemizygous" };

        private static readonly string[] TypeFiles =
        {
            "PolyHighResolution", "MonoHighResolution", "NoMinorHom", "CallRateBelowThreshold", "OffTargetVariant", "Other"
        };

        private static void WritePerformance(Run run, string outDir, string performanceName, TextTable metrics, List<(string[] Row, string Type)> rows)
        {
            // Every row gets BestProbeset 1 here, so probesets of the same marker are never
            // weighed against each other; the real ps-classification marks a single best probeset
            // per marker.
            Outputs.Table(Outputs.In(outDir, performanceName), Outputs.Headers(run),
                metrics.Columns.Concat(new[] { "ConversionType", "BestProbeset", "BestandRecommended" }),
                rows.Select(r => r.Row.Concat(new[] { r.Type, "1", Recommended.Contains(r.Type) ? "1" : "0" })));
            Outputs.Table(Outputs.In(outDir, "Recommended.ps"), new KeyValuePair<string, string>[0], new[] { "probeset_id" },
                rows.Where(r => Recommended.Contains(r.Type)).Select(r => new[] { r.Row[0] }));
            foreach (string type in TypeFiles)
            {
                Outputs.Table(Outputs.In(outDir, type + ".ps"), new KeyValuePair<string, string>[0], new[] { "probeset_id" },
                    rows.Where(r => r.Type == type).Select(r => new[] { r.Row[0] }));
            }
        }

        /// <summary>
        /// Supplemental classification: the probesets that the first classification left out of
        /// the recommended ones are classified again with the job's (ps_supplemental) cutoffs;
        /// writes Supplemental.snp-posteriors.txt (the posteriors of those probesets) and
        /// Supplemental.ps.performance.txt into the output folder.
        /// </summary>
        public static void RunSupplemental(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string posteriorsFile = job.Require("posterior-file");
            string outDir = job.Require("output-dir");
            string performance = job.Get("performance-file") ?? BatchFile(job, "SNPolisher\\Ps.performance.txt");
            if (performance == null || !File.Exists(performance))
                throw new StandInException("The probeset performance \"" + performance + "\" does not exist.");
            var previous = TextTable.Read(performance);
            int typeCol = previous.RequireColumn("ConversionType", performance);
            var notRecommended = previous.Rows.Where(r => !Recommended.Contains(r[typeCol])).ToList();
            run.Stage("classification");
            var table = new TextTableBuilder(previous.Columns.Take(typeCol).ToArray(), notRecommended.Select(r => r.Take(typeCol).ToArray()));
            var rows = Classify(job, table.Table);
            var keep = new HashSet<string>(rows.Where(r => Recommended.Contains(r.Type)).Select(r => r.Row[0]));
            run.Stage("writing");
            var posteriors = TextTable.Read(posteriorsFile);
            Outputs.Table(Outputs.In(outDir, "Supplemental.snp-posteriors.txt"), Outputs.Headers(run), posteriors.Columns,
                posteriors.Rows.Where(r => keep.Contains(r[0])));
            Outputs.Table(Outputs.In(outDir, "Supplemental.ps.performance.txt"), Outputs.Headers(run),
                table.Table.Columns.Concat(new[] { "ConversionType" }), rows.Select(r => r.Row.Concat(new[] { r.Type })));
            run.Message(keep.Count + " probesets recovered by the supplemental classification.");
        }

        /// <summary>
        /// OTV caller: for the probesets of the pid-file, a sample whose total signal lies below a
        /// quarter of the probeset's median is an off-target variant (call code 12 in the genotype
        /// matrix when update-blob is set). Writes OTV.snp-posteriors.txt (the posteriors with an
        /// OTV cluster) into the output folder.
        /// </summary>
        public static void RunOtvCaller(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string posteriorsFile = job.Require("posterior-file");
            string outDir = job.Require("output-dir");
            string batch = job.Get("batch-folder");
            string pidFile = job.Get("pid-file");
            var pids = pidFile != null && File.Exists(pidFile) ? new HashSet<string>(TextTable.Read(pidFile).Rows.Select(r => r[0])) : null;
            string summary = job.Get("summary-file") ?? BatchFile(job, "AxiomGT1.summary.txt");
            string callsFile = job.Get("call-file") ?? BatchFile(job, "AxiomGT1.calls.txt");
            var calls = CallSet.Read(callsFile, job.Get("confidence-file") ?? BatchFile(job, "AxiomGT1.confidences.txt"), summary, batch);
            run.Stage("otv-calling");
            var otv = new Dictionary<string, List<int>>();
            for (int p = 0; p < calls.Probesets.Count; p++)
            {
                string id = calls.Probesets[p].Id;
                if (pids != null && !pids.Contains(id))
                    continue;
                var totals = Enumerable.Range(0, calls.SampleNames.Length).Select(s => calls.A[p, s] + calls.B[p, s]).OrderBy(t => t).ToList();
                double median = totals[totals.Count / 2];
                var samples = Enumerable.Range(0, calls.SampleNames.Length).Where(s => calls.A[p, s] + calls.B[p, s] < median / 4).ToList();
                if (samples.Count > 0)
                    otv[id] = samples;
            }
            run.Stage("writing");
            var posteriors = TextTable.Read(posteriorsFile);
            Outputs.Table(Outputs.In(outDir, "OTV.snp-posteriors.txt"), Outputs.Headers(run), posteriors.Columns.Concat(new[] { "OTV" }),
                posteriors.Rows.Where(r => pids == null || pids.Contains(r[0]) || !job.Flag("output-otv-only"))
                    .Select(r => r.Concat(new[] { otv.ContainsKey(r[0]) ? "-4,0.1," + otv[r[0]].Count + "," + otv[r[0]].Count + ",6,0.1,0" : "0,0,0,0,0,0,0" })));
            if (job.Flag("update-blob") && !string.IsNullOrEmpty(batch))
                Blob.SetCalls(batch, otv, 12);
            run.Message(otv.Count + " probesets with off-target variants.");
        }
    }

    /// <summary>A table made from columns and rows in memory.</summary>
    internal class TextTableBuilder
    {
        public TextTableBuilder(string[] columns, IEnumerable<string[]> rows)
        {
            Table = new TextTable();
            Table.Columns = columns;
            Table.Rows.AddRange(rows);
        }

        public TextTable Table { get; }
    }
}
