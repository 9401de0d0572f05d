// Part of the stand-in for the analysis executables (see Program.cs): axas-qc-collector.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

namespace AptStandIn
{
    internal static class QcCollector
    {
        /// <summary>The batch tables collected when the config file names none.</summary>
        private static readonly string[] DefaultFiles =
        {
            "QC\\Geno-qcResults.txt", "QC\\GenotypingQC.report.txt", "QC\\Sample_QCSummary.txt", "QC\\Plate_QCSummary.txt",
            "AxiomGT1.report.txt", "SNPolisher\\SNP_QCSummary.txt"
        };

        /// <summary>
        /// Collects the batch's QC tables into one JSON file: per table (the config file's File
        /// elements, @name, where it exists) its rows as objects keyed by column, plus the number
        /// of samples and of tables found.
        /// </summary>
        public static void Run(Run run)
        {
            JobOrder job = run.Job;
            run.Stages(2);
            run.Stage("collecting");
            string dataDir = job.Require("data-dir");
            string output = job.Require("json-output-file");
            string config = job.Get("config-file");
            var files = config != null && File.Exists(config)
                ? XDocument.Load(config).Descendants("File").Select(f => (string)f.Attribute("name")).Where(n => !string.IsNullOrEmpty(n)).ToArray()
                : DefaultFiles;

            var tables = new Dictionary<string, object>();
            foreach (string name in files)
            {
                string path = Path.Combine(dataDir, name);
                if (!File.Exists(path))
                    continue;
                var table = TextTable.Read(path);
                tables[name.Replace('\\', '/')] = table.Rows.Select(r => table.Columns.Select((c, i) => (c, i)).ToDictionary(x => x.c, x => x.i < r.Length ? r[x.i] : null)).ToList();
            }
            string report = Path.Combine(dataDir, "QC\\Geno-qcResults.txt");
            int samples = File.Exists(report) ? TextTable.Read(report).Rows.Count : 0;
            run.Stage("writing");
            var document = new Dictionary<string, object>
            {
                ["batch"] = Path.GetFileName(dataDir.TrimEnd('/', '\\')),
                ["created"] = DateTime.Now.ToString("s"),
                ["num-samples"] = samples,
                ["num-tables"] = tables.Count,
                ["tables"] = tables
            };
            Outputs.Write(output, w => w.Write(JsonSerializer.Serialize(document, new JsonSerializerOptions { WriteIndented = true })));
            run.Message("Collected " + tables.Count + " QC tables.");
        }
    }
}
