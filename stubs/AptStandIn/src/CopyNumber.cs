// Part of the stand-in for the analysis executables (see Program.cs): the copy-number programs
// apt-copynumber-axiom-{safer,cnvmix,hmm} (copy-number calls, regions and segments, as text tables
// and as the .cnv.a5 data file),
// apt-copynumber-axiom-ref (reference creation) and apt-copynumber-axiom-cnvmix-util (region
// metrics).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HDF5DotNet;
using Zensaro.Data.Hdf5;

namespace AptStandIn
{
    internal static class CopyNumber
    {
        /// <summary>The program's analysis name, the prefix of its output files.</summary>
        private static string AnalysisName(Run run)
        {
            string name = Path.GetFileNameWithoutExtension(run.ProgramName).ToLowerInvariant();
            return run.Job.Get("analysis-name") ?? (name.EndsWith("cnvmix") ? "AxiomCNVMix" : name.EndsWith("hmm") ? "AxiomHMM" : "AxiomCN");
        }

        /// <summary>
        /// The copy-number signal of every probeset and sample: the total allele signal A + B
        /// (the single atom's signal for a copy-number probeset), from the summary that the
        /// genotyping step wrote (summary-file; a .a5 name is read from the text summary beside
        /// it, the stand-in writes summaries as text) or else from the CEL files.
        /// </summary>
        private static (List<string> Probesets, List<string> Samples, double[,] Signal) Signals(Run run)
        {
            JobOrder job = run.Job;
            string summary = job.Get("summary-file");
            if (!string.IsNullOrEmpty(summary) && summary.EndsWith(".a5", StringComparison.OrdinalIgnoreCase))
                summary = summary.Substring(0, summary.Length - 3) + ".txt";
            if (!string.IsNullOrEmpty(summary) && File.Exists(summary))
            {
                var table = TextTable.Read(summary);
                var samples = table.Columns.Skip(1).ToList();
                var ids = new List<string>();
                var sums = new Dictionary<string, double[]>();
                foreach (var row in table.Rows)
                {
                    string id = row[0].EndsWith("-A") || row[0].EndsWith("-B") ? row[0].Substring(0, row[0].Length - 2) : row[0];
                    if (!sums.TryGetValue(id, out var values))
                    {
                        ids.Add(id);
                        sums[id] = values = new double[samples.Count];
                    }
                    for (int s = 0; s < samples.Count; s++)
                        values[s] += TextTable.Number(row[s + 1]);
                }
                var signal = new double[ids.Count, samples.Count];
                for (int p = 0; p < ids.Count; p++)
                    for (int s = 0; s < samples.Count; s++)
                        signal[p, s] = sums[ids[p]][s];
                return (ids, samples, signal);
            }

            var design = Design.Read(job);
            var cels = CelFile.ReadAll(run, job.CelFiles());
            var probesets = design.Probesets.Where(p => !p.Type.Equals("dqc", StringComparison.OrdinalIgnoreCase)).ToList();
            var result = new double[probesets.Count, cels.Count];
            for (int p = 0; p < probesets.Count; p++)
                for (int s = 0; s < cels.Count; s++)
                    result[p, s] = probesets[p].Atoms.Sum(a => cels[s].Mean(a));
            return (probesets.Select(p => p.Id).ToList(), cels.Select(c => c.Name).ToList(), result);
        }

        /// <summary>
        /// The reference signal of each probeset: from reference-file where it is a reference
        /// that apt-copynumber-axiom-ref (this stand-in) wrote (its table reference_signal, see
        /// WriteReference), else (no reference given, or a reference model without that table)
        /// the median over the samples.
        /// </summary>
        private static double[] Reference(JobOrder job, List<string> probesets, double[,] signal)
        {
            string given = job.Get("reference-file");
            string file = job.LibraryFile(given);
            if (!string.IsNullOrEmpty(given) && file == null)
                throw new StandInException("The reference file \"" + given + "\" does not exist.");
            Dictionary<string, double> stored = null;
            if (file != null)
            {
                using (var reader = new Hdf5RefModelReader())
                {
                    var table = reader.Open(file) ? reader.ReadDataTableToSimpleTable("/", ReferenceSignal) : null;
                    stored = table?.Rows.ToDictionary(r => (string)r[0], r => Convert.ToDouble(r[1]));
                }
            }
            int ns = signal.GetLength(1);
            return probesets.Select((id, p) => stored != null && stored.TryGetValue(id, out double v)
                ? v
                : Median(Enumerable.Range(0, ns).Select(s => signal[p, s]))).ToArray();
        }

        private static double Median(IEnumerable<double> values)
        {
            var sorted = values.OrderBy(v => v).ToList();
            return sorted.Count == 0 ? double.NaN : sorted.Count % 2 == 1 ? sorted[sorted.Count / 2] : (sorted[sorted.Count / 2 - 1] + sorted[sorted.Count / 2]) / 2;
        }

        /// <summary>log2 ratios to the reference; MAPD (median absolute difference of neighbouring
        /// probesets' ratios) and waviness (standard deviation of the ratios) per sample.</summary>
        private static (double[,] Lr, double[] Mapd, double[] Waviness) Ratios(double[,] signal, double[] reference)
        {
            int np = signal.GetLength(0), ns = signal.GetLength(1);
            var lr = new double[np, ns];
            var mapd = new double[ns];
            var wav = new double[ns];
            for (int s = 0; s < ns; s++)
            {
                for (int p = 0; p < np; p++)
                    lr[p, s] = Math.Log(Math.Max(signal[p, s], 1) / Math.Max(reference[p], 1), 2);
                mapd[s] = np < 2 ? 0 : Median(Enumerable.Range(1, np - 1).Select(p => Math.Abs(lr[p, s] - lr[p - 1, s])));
                double mean = Enumerable.Range(0, np).Average(p => lr[p, s]);
                wav[s] = Math.Sqrt(Enumerable.Range(0, np).Average(p => (lr[p, s] - mean) * (lr[p, s] - mean)));
            }
            return (lr, mapd, wav);
        }

        /// <summary>The copy number of a log2 ratio: 2 * 2^ratio, rounded, 0 to 4.</summary>
        private static int State(double lr) => Math.Max(0, Math.Min(4, (int)Math.Round(2 * Math.Pow(2, lr))));

        /// <summary>
        /// Copy-number calls: per sample MAPD and waviness in the report (passing where they are
        /// within mapd-max and waviness-sd-max; the stand-in tunes with no control samples), with
        /// its plate barcode from the genotyping report (report-file); per probeset and sample
        /// the copy number; per sample and region (the fixed regions of the region file where the
        /// job names one, else chrX, chrY and one region of the autosomes, see Regions) the
        /// median log2 ratio and the copy number of it, with a region-info header line of each
        /// region's place; per region the number of samples at each copy number and whether the
        /// plates agree (Plate inlier status: Pass where every plate's most common copy number is
        /// the batch's); per sample the segments (runs of neighbouring probesets with the same
        /// copy number), in the batch root (the folder that holds out-dir, CNData), where the
        /// program names that file, and the data file of them (WriteCnvFile).
        /// </summary>
        public static void Run(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string outDir = job.Get("out-dir") ?? job.Require("output-dir");
            string name = AnalysisName(run);
            var (probesets, samples, signal) = Signals(run);
            var barcodes = Plates(job.Get("report-file"));
            string Barcode(int s) => barcodes.TryGetValue(samples[s], out string b) ? b : string.Empty;
            run.Stage("copy-number");
            var reference = Reference(job, probesets, signal);
            var (lr, mapd, wav) = Ratios(signal, reference);
            double mapdMax = job.Number("mapd-max", double.MaxValue), wavMax = job.Number("waviness-sd-max", double.MaxValue);
            int np = probesets.Count, ns = samples.Count;
            var headers = Outputs.Headers(run, ("analysis-name", name));

            run.Stage("writing");
            Outputs.Table(Outputs.In(outDir, name + ".report.txt"), headers, new[]
                {
                    "cel_files", PlateBarcode, "MAPD", "CN passes MAPD", "WavinessSD", "CN passes WavinessSD", "CN passes QC",
                    "Control chosen", "Control used", "Number of controls for CN tuning", "CN tuned using controls"
                },
                Enumerable.Range(0, ns).Select(s => new[]
                {
                    samples[s], Barcode(s), Outputs.Format(mapd[s]), YesNo(mapd[s] <= mapdMax), Outputs.Format(wav[s]), YesNo(wav[s] <= wavMax),
                    YesNo(mapd[s] <= mapdMax && wav[s] <= wavMax), "no", "no", "0", "no"
                }));
            Outputs.Table(Outputs.In(outDir, name + ".cnpscalls.txt"), headers, new[] { "probeset_id" }.Concat(samples),
                Enumerable.Range(0, np).Select(p => new[] { probesets[p] }.Concat(Enumerable.Range(0, ns).Select(s => State(lr[p, s]).ToString()))));

            var regions = Regions(job, probesets);
            var places = Place(job, probesets);
            var ratio = regions.Select(r => Enumerable.Range(0, ns).Select(s => Median(r.Members.Select(p => lr[p, s]))).ToArray()).ToList();
            var state = ratio.Select(r => r.Select(State).ToArray()).ToList();
            var regionHeaders = headers.Concat(new[] { new KeyValuePair<string, string>("region-info-order", "ID:chromosome:start:stop") })
                .Concat(regions.Select((r, i) => new KeyValuePair<string, string>("region-info-" + (i + 1),
                    r.Name + ":" + places.Chr[r.Members[0]] + ":" + r.Members.Min(p => places.Position[p]) + ":" + r.Members.Max(p => places.Position[p]))));
            Outputs.Table(Outputs.In(outDir, name + ".cnregioncalls.txt"), regionHeaders, new[] { "cel_files", "CN_Region", "CN_State", "MedianLog2Ratio" },
                Enumerable.Range(0, ns).SelectMany(s => regions.Select((r, i) => new[] { samples[s], r.Name, state[i][s].ToString(), Outputs.Format(ratio[i][s]) })));
            Outputs.Table(Outputs.In(outDir, name + ".cnregions.summary.txt"), headers,
                new[] { "CN_Region", "Plate inlier status" }.Concat(Enumerable.Range(0, 7).Select(c => "Number of CN " + c))
                    .Concat(new[] { "Number of NoCall" }).Concat(Enumerable.Range(0, 6).Select(c => "Number of NoCall_" + c + "or" + (c + 1))),
                regions.Select((r, i) =>
                {
                    int common = MostCommon(state[i]);
                    bool inlier = Enumerable.Range(0, ns).GroupBy(Barcode).All(plate => MostCommon(plate.Select(s => state[i][s])) == common);
                    // Every sample has a call: the stand-in's copy numbers are whole numbers.
                    return new[] { r.Name, inlier ? "Pass" : "Fail" }.Concat(Enumerable.Range(0, 7).Select(c => state[i].Count(x => x == c).ToString()))
                        .Concat(Enumerable.Repeat("0", 7));
                }));

            // Segments: per sample and chromosome, runs of neighbouring probesets with the same copy number.
            var segments = Runs(places.Chromosomes, ns, (p, s) => State(lr[p, s]));
            Outputs.Table(Outputs.In(Path.GetDirectoryName(outDir), name + ".cnsegments.txt"), headers, new[] { "sample_name", "start_probeset", "end_probeset", "cn_state", "num_probesets" },
                segments.Select(g => new[] { samples[g.Sample], probesets[g.Members[0]], probesets[g.Members.Last()], g.Value.ToString(), g.Members.Count.ToString() }));
            WriteCnvFile(job, Outputs.In(outDir, name + ".cnv.a5"), headers, probesets, samples, lr, places, segments, regions);
            run.Message("Called copy number of " + ns + " samples over " + regions.Count + " regions.");
        }

        /// <summary>The report column of a sample's plate (the CEL header parameter of it).</summary>
        private const string PlateBarcode = "zensaro-plate-barcode";

        /// <summary>The plate barcode of each sample of a report (a genotyping or copy-number
        /// report), none where the report or its barcode column is not there.</summary>
        private static Dictionary<string, string> Plates(string reportFile)
        {
            var plates = new Dictionary<string, string>();
            if (!File.Exists(reportFile))
                return plates;
            var report = TextTable.Read(reportFile);
            int cel = report.ColumnIndex("cel_files"), plate = report.ColumnIndex(PlateBarcode);
            if (cel >= 0 && plate >= 0)
                report.Rows.ForEach(r => plates[r[cel]] = r[plate]);
            return plates;
        }

        private static string YesNo(bool value) => value ? "yes" : "no";

        /// <summary>The most frequent of the values, the smallest of those tied; default where there are none.</summary>
        private static T MostCommon<T>(IEnumerable<T> values) =>
            values.GroupBy(v => v).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key).FirstOrDefault();

        /// <summary>
        /// Where the stand-in places the probesets (it reads no genome annotation): on the
        /// chromosome that the special SNPs give, else on chromosome 1, one after another in
        /// design order, the k-th probeset of a chromosome at position 1000 k.
        /// </summary>
        private class Places
        {
            public string[] Chr;
            public int[] Position;
            public List<List<int>> Chromosomes;
        }

        private static Places Place(JobOrder job, List<string> probesets)
        {
            var special = SpecialSnps.Read(job);
            var places = new Places { Chr = probesets.Select(id => special.Rows.TryGetValue(id, out var r) ? r.Chr : "1").ToArray(), Position = new int[probesets.Count] };
            places.Chromosomes = Enumerable.Range(0, probesets.Count).GroupBy(p => places.Chr[p]).Select(g => g.ToList()).ToList();
            foreach (var chromosome in places.Chromosomes)
                for (int k = 0; k < chromosome.Count; k++)
                    places.Position[chromosome[k]] = 1000 * (k + 1);
            return places;
        }

        /// <summary>Per sample and chromosome, the runs of neighbouring probesets with the same value.</summary>
        private static List<(int Sample, List<int> Members, int Value)> Runs(List<List<int>> chromosomes, int ns, Func<int, int, int> value)
        {
            var runs = new List<(int, List<int>, int)>();
            for (int s = 0; s < ns; s++)
            {
                foreach (var chromosome in chromosomes)
                {
                    var current = new List<int>();
                    foreach (int p in chromosome)
                    {
                        if (current.Count > 0 && value(p, s) != value(current[0], s))
                        {
                            runs.Add((s, current, value(current[0], s)));
                            current = new List<int>();
                        }
                        current.Add(p);
                    }
                    runs.Add((s, current, value(current[0], s)));
                }
            }
            return runs;
        }

        /// <summary>
        /// The copy-number data file (&lt;analysis name&gt;.cnv.a5) that the viewer reads: Header
        /// (the run's headers and reference-file as key/val rows), probeset (probeset_id, chr,
        /// position), sample (samplename), per sample cn_segment/&lt;sample&gt; (the segments:
        /// chr, start_position, stop_position, state, region (the region of the first probeset),
        /// marker_count, log2ratio_median), AllelicDifferences/&lt;sample&gt; (the Log2Ratio of
        /// each probeset, in the probeset table's order) and, where the calls of the genotyping are
        /// found (loh-calls-file, else the genotype matrix beside it), loh_segment/&lt;sample&gt;:
        /// the runs of probesets called homozygous (loh 1) and the runs between them (loh 0).
        /// </summary>
        private static void WriteCnvFile(JobOrder job, string path, List<KeyValuePair<string, string>> headers, List<string> probesets, List<string> samples,
            double[,] lr, Places places, List<(int Sample, List<int> Members, int Value)> segments, List<Region> regions)
        {
            int np = probesets.Count;
            var regionOf = new Dictionary<int, string>();
            foreach (var region in regions)
                region.Members.ForEach(p => regionOf[p] = region.Name);
            string lohCalls = job.Get("loh-calls-file");
            CallSet calls = string.IsNullOrEmpty(lohCalls) ? null : CallSet.TryRead(lohCalls, null, null, Path.GetDirectoryName(lohCalls));
            if (!string.IsNullOrEmpty(job.Get("reference-file")))
                headers = headers.Concat(new[] { new KeyValuePair<string, string>("reference-file", job.Get("reference-file")) }).ToList();

            Hdf5Table.WriteFile(path, file =>
            {
                Group(file, "Header", g => Hdf5Table.WriteTable(g, "_&keyvals", new[] { ("key", "s64"), ("val", "s1024") }, headers.Select(h => new object[] { h.Key, h.Value }).ToArray()));
                Hdf5Table.WriteTable(file, "probeset", new[] { ("probeset_id", "s64"), ("chr", "s8"), ("position", "i") },
                    Enumerable.Range(0, np).Select(p => new object[] { probesets[p], places.Chr[p], places.Position[p] }).ToArray());
                Hdf5Table.WriteTable(file, "sample", new[] { ("samplename", "s256") }, samples.Select(x => new object[] { x }).ToArray());
                Group(file, "cn_segment", g =>
                {
                    for (int s = 0; s < samples.Count; s++)
                    {
                        Hdf5Table.WriteTable(g, samples[s], new[] { ("chr", "s8"), ("start_position", "i"), ("stop_position", "i"), ("state", "i"), ("region", "s64"), ("marker_count", "i"), ("log2ratio_median", "f") },
                            segments.Where(x => x.Sample == s).Select(x => new object[]
                            {
                                places.Chr[x.Members[0]], places.Position[x.Members[0]], places.Position[x.Members.Last()], x.Value,
                                regionOf.TryGetValue(x.Members[0], out string r) ? r : places.Chr[x.Members[0]], x.Members.Count, (float)Median(x.Members.Select(p => lr[p, s]))
                            }).ToArray());
                    }
                });
                Group(file, "AllelicDifferences", g =>
                {
                    for (int s = 0; s < samples.Count; s++)
                        Hdf5Table.WriteTable(g, samples[s], new[] { ("Log2Ratio", "f") }, Enumerable.Range(0, np).Select(p => new object[] { (float)lr[p, s] }).ToArray());
                });
                if (calls == null)
                    return;
                var row = Enumerable.Range(0, calls.Probesets.Count).ToDictionary(p => calls.Probesets[p].Id);
                var column = Enumerable.Range(0, calls.SampleNames.Length).ToDictionary(s => calls.SampleNames[s]);
                var loh = Runs(places.Chromosomes, samples.Count, (p, s) => row.TryGetValue(probesets[p], out int r) && column.TryGetValue(samples[s], out int c)
                    && (calls.Calls[r, c] == CallSet.AA || calls.Calls[r, c] == CallSet.BB) ? 1 : 0);
                Group(file, "loh_segment", g =>
                {
                    foreach (int s in Enumerable.Range(0, samples.Count).Where(s => column.ContainsKey(samples[s])))
                    {
                        Hdf5Table.WriteTable(g, samples[s], new[] { ("chr", "s8"), ("start_position", "i"), ("stop_position", "i"), ("loh", "i"), ("marker_count", "i") },
                            loh.Where(x => x.Sample == s).Select(x => new object[]
                            {
                                places.Chr[x.Members[0]], places.Position[x.Members[0]], places.Position[x.Members.Last()], x.Value, x.Members.Count
                            }).ToArray());
                    }
                });
            });
            // The whole genome view takes the file of the data folder whose path ends in
            // "CNData\<name>.cnv.a5", a Windows path: on Linux a file of that name in the folder.
            string folder = Path.GetDirectoryName(path);
            if (!OperatingSystem.IsWindows() && Path.GetFileName(folder) == "CNData")
                File.Copy(path, Path.Combine(folder, "CNData\\" + Path.GetFileName(path)), true);
        }

        private static void Group(H5FileId file, string name, Action<H5GroupId> write)
        {
            H5GroupId group = H5G.create(file, name);
            write(group);
            H5G.close(group);
        }

        private class Region
        {
            public string Name;
            public List<int> Members = new List<int>();
        }

        /// <summary>
        /// The regions of the region file that the job names (cn-region-file: columns cn_region
        /// and probeset_id), else chrX and chrY (from the special SNPs) and one region of the
        /// rest, the autosomes.
        /// </summary>
        private static List<Region> Regions(JobOrder job, List<string> probesets)
        {
            var index = probesets.Select((id, i) => (id, i)).ToDictionary(x => x.id, x => x.i);
            string file = job.LibraryFileOf("cn-region-file");
            var regions = new List<Region>();
            if (file != null)
            {
                var table = TextTable.Read(file);
                int r = table.RequireColumn("cn_region", file), id = table.RequireColumn("probeset_id", file);
                foreach (var group in table.Rows.GroupBy(row => row[r]))
                {
                    var region = new Region { Name = group.Key };
                    region.Members.AddRange(group.Where(row => index.ContainsKey(row[id])).Select(row => index[row[id]]));
                    if (region.Members.Count > 0)
                        regions.Add(region);
                }
                return regions;
            }
            var special = SpecialSnps.Read(job);
            foreach (var group in Enumerable.Range(0, probesets.Count).GroupBy(i => special.IsX(probesets[i]) ? "chrX" : special.IsY(probesets[i]) ? "chrY" : "autosomes"))
            {
                var region = new Region { Name = group.Key };
                region.Members.AddRange(group);
                regions.Add(region);
            }
            return regions;
        }

        /// <summary>
        /// Reference creation: per probeset the median signal over the samples, written to
        /// new-reference-file (WriteReference) with the counts of the samples by sex (SexCounts);
        /// with a report (qc-results-file) of each sample's MAPD and waviness against it and
        /// whether they are within mapd-max and waviness-sd-max.
        /// </summary>
        public static void RunReference(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(3);
            run.Stage("reading");
            string referenceFile = job.Get("new-reference-file") ?? job.Require("reference-file");
            var (probesets, samples, signal) = Signals(run);
            var sexCounts = SexCounts(run);
            run.Stage("reference");
            int ns = samples.Count;
            var medians = probesets.Select((id, p) => Median(Enumerable.Range(0, ns).Select(s => signal[p, s]))).ToArray();
            var (_, mapd, wav) = Ratios(signal, medians);
            run.Stage("writing");
            WriteReference(referenceFile, probesets, medians, sexCounts);
            string report = job.Get("qc-results-file")
                ?? Outputs.In(job.Get("out-dir") ?? Path.GetDirectoryName(referenceFile), Path.GetFileNameWithoutExtension(referenceFile) + ".cnref_qc_report.txt");
            double mapdMax = job.Number("mapd-max", double.MaxValue), wavMax = job.Number("waviness-sd-max", double.MaxValue);
            Outputs.Table(report, Outputs.Headers(run), new[] { "cel_files", "MAPD", "WavinessSd", "CN passes MAPD", "CN passes WavinessSD" },
                Enumerable.Range(0, ns).Select(s => new[]
                {
                    samples[s], Outputs.Format(mapd[s]), Outputs.Format(wav[s]), mapd[s] <= mapdMax ? "yes" : "no", wav[s] <= wavMax ? "yes" : "no"
                }));
            run.Message("Made a copy-number reference of " + ns + " samples.");
        }

        /// <summary>The stand-in's table of the reference signal in a reference model.</summary>
        private const string ReferenceSignal = "reference_signal";

        /// <summary>
        /// The reference's sex parameters, which AGATHA checks (Utils.ReferenceModelGenderCheck):
        /// the job's CEL files counted by the sex that the QC genotyping gives them
        /// (CallSet.CallSignals: female with a heterozygous call on chrX, male without, unknown
        /// with no chrX probeset). That rule leaves no sample blank.
        /// </summary>
        private static string[] SexCounts(Run run)
        {
            JobOrder job = run.Job;
            var sexes = CallSet.Call(run, CelFile.ReadAll(run, job.CelFiles()), Design.Read(job), SpecialSnps.Read(job), job.Number("confidence-threshold", 0.15)).Gender;
            return new[]
            {
                "blank-gender-cel-count=0", "male-cel-count=" + sexes.Count(g => g == "male"),
                "female-cel-count=" + sexes.Count(g => g == "female"), "unknown-gender-cel-count=" + sexes.Count(g => g == "unknown")
            };
        }

        /// <summary>
        /// Writes a copy-number reference as an HDF5 reference model in the layout that 001's
        /// Hdf5RefModelReader reads: the data set Parameters (column Parameter, one "key=value" a
        /// row) and the table reference_signal (probeset_id, median_signal).
        /// </summary>
        public static void WriteReference(string path, IList<string> probesets, IList<double> signal, IEnumerable<string> parameters)
        {
            Hdf5Table.WriteFile(path, file =>
            {
                Hdf5Table.WriteTable(file, "Parameters", new[] { ("Parameter", "s256") }, parameters.Select(p => new object[] { p }).ToArray());
                Hdf5Table.WriteTable(file, ReferenceSignal, new[] { ("probeset_id", "s64"), ("median_signal", "f") },
                    Enumerable.Range(0, probesets.Count).Select(p => new object[] { probesets[p], (float)signal[p] }).ToArray());
            });
        }

        /// <summary>
        /// Region metrics: per region of the region calls (fixed-cn-region-calls-file) its QC
        /// rates, each against the stand-in's minimum of 90 percent: the share of samples with a
        /// call (Cluster solution rate), of samples whose raw copy number 2 * 2^MedianLog2Ratio
        /// is within 0.25 of their call (Integer CN_Raw rate), of plates (the plate barcodes of
        /// the copy-number report beside the calls) whose most common call is the region's
        /// (Plate inlier rate) and of samples with the region's most common call (Concordance).
        /// With a batch folder (the best-practices reference workflow) it also writes the
        /// reference normals, one row per sample and region, as the HDF5 table
        /// CN_reference_normal (cel_files, CN_Region, normal_cn TRUE where the call is 2,
        /// normal_cn_state, and normal_cn.original, the flag as the run set it) into the batch's
        /// data folder.
        /// </summary>
        public static void RunRegionMetrics(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(2);
            run.Stage("reading");
            string outDir = job.Require("out-dir");
            string calls = job.Require("fixed-cn-region-calls-file");
            var table = TextTable.Read(calls);
            int sample = table.RequireColumn("cel_files", calls), region = table.RequireColumn("CN_Region", calls), call = table.RequireColumn("CN_State", calls);
            int ratio = table.RequireColumn("MedianLog2Ratio", calls);
            var plateOf = Plates(calls.EndsWith("cnregioncalls.txt") ? calls.Substring(0, calls.Length - "cnregioncalls.txt".Length) + "report.txt" : null);
            run.Stage("writing");
            string name = job.Get("analysis-name") ?? "CNVmixUtil";
            const double minimum = 90;
            string Rate(double share) => Outputs.Format(100 * share);
            string Status(double share) => 100 * share >= minimum ? "Pass" : "Fail";
            Outputs.Table(Outputs.In(outDir, name + ".cnregions.qc.txt"), Outputs.Headers(run), new[]
                {
                    "CN_Region", "Cluster solution status", "Integer rate status", "Plate inlier status", "Concordance status", "Cluster solution rate",
                    "Minimum solution rate", "Integer CN_Raw rate", "Minimum integer CN_Raw rate", "Plate inlier rate", "Concordance", "Minimum concordance"
                },
                table.Rows.GroupBy(r => r[region]).Select(g =>
                {
                    var called = g.Where(r => int.TryParse(r[call], out _)).ToList();
                    string common = MostCommon(called.Select(r => r[call]));
                    double solution = (double)called.Count / g.Count();
                    double integer = (double)called.Count(r => Math.Abs(2 * Math.Pow(2, TextTable.Number(r[ratio])) - int.Parse(r[call])) <= 0.25) / g.Count();
                    var plates = called.GroupBy(r => plateOf.TryGetValue(r[sample], out string p) ? p : string.Empty).ToList();
                    double inlier = plates.Count == 0 ? 0 : (double)plates.Count(p => MostCommon(p.Select(r => r[call])) == common) / plates.Count;
                    double concordance = (double)called.Count(r => r[call] == common) / g.Count();
                    return new[]
                    {
                        g.Key, Status(solution), Status(integer), Status(inlier), Status(concordance),
                        Rate(solution), Outputs.Format(minimum), Rate(integer), Outputs.Format(minimum), Rate(inlier), Rate(concordance), Outputs.Format(minimum)
                    };
                }));
            string batch = job.Get("batch-folder");
            if (!string.IsNullOrEmpty(batch))
            {
                string normals = Path.Combine(batch, job.Get("batch-folder-data-dir") ?? "AxiomAnalysisSuiteData", "CN_reference_normal.a5");
                string Normal(string[] r) => r[call] == "2" ? "TRUE" : "FALSE";
                Hdf5Table.WriteFile(normals, file => Hdf5Table.WriteTable(file, "CN_reference_normal",
                    new[] { ("cel_files", "s256"), ("CN_Region", "s64"), ("normal_cn", "s8"), ("normal_cn_state", "i"), ("normal_cn.original", "s8") },
                    table.Rows.Select(r => new object[] { r[sample], r[region], Normal(r), int.TryParse(r[call], out int c) ? c : -1, Normal(r) }).ToArray()));
            }
            run.Message("Region metrics written.");
        }
    }
}
