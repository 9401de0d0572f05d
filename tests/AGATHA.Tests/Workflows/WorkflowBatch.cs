using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Library.DataAccess.Binary;
using AGATHA_Services;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Binary;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;
using HDF5DotNet;
using Unity;
using Zensaro.Data.Calvin;

namespace AGATHA.Tests.Workflows
{
    /// <summary>
    /// A small analysis set-up in a temp folder: a library for chip "Chip" (the analysis XMLs, the
    /// probeset design, special SNPs), CEL files written as Calvin files, the analysis and threshold
    /// configurations, and the services a workflow is run with. The analysis programs are the
    /// stand-in (stubs/AptStandIn) that the build puts beside the analysis assembly.
    /// </summary>
    public sealed class WorkflowBatch : IDisposable
    {
        public const string Chip = "Chip";

        /// <summary>Allele intensities of a genotype: AA, AB, BB, and a sample whose alleles do not separate.</summary>
        private static readonly Dictionary<char, (float A, float B)> Signals = new Dictionary<char, (float, float)>
        {
            ['A'] = (2000, 200), ['H'] = (1100, 1000), ['B'] = (200, 2000), ['N'] = (1000, 1000), ['Q'] = (2000, 100), ['O'] = (150, 100), ['a'] = (1000, 100)
        };

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "agatha-wf-" + Guid.NewGuid().ToString("N"));
        public string Library => Path.Combine(Dir, "lib");
        public string Output => Path.Combine(Dir, "batch");
        public readonly List<string> Cels = new List<string>();
        private readonly List<(string Name, string Genotypes, string Well)> _samples = new List<(string, string, string)>();
        public readonly IConfigurationService Configuration;
        public readonly Fake<IConfigurationService> ConfigurationFake;
        public readonly ILoggingService Logging;
        public readonly List<string> LoggedErrors = new List<string>();
        public readonly ThresholdConfiguration Thresholds = new ThresholdConfiguration();
        public readonly AnalysisConfiguration Analysis;

        /// <summary>Probeset ids: ten autosomal, two on chrX, then two non-polymorphic dish QC probesets.</summary>
        public static readonly string[] Probesets = Enumerable.Range(1, 10).Select(i => "AX-" + i).Concat(new[] { "AX-X1", "AX-X2", "DQC-1", "DQC-2" }).ToArray();

        public WorkflowBatch()
        {
            Directory.CreateDirectory(Library);
            Directory.CreateDirectory(Path.Combine(Dir, "workflows"));
            Configuration = Fake<IConfigurationService>.Create(out ConfigurationFake);
            ConfigurationFake.Values["WorkflowPath"] = Path.Combine(Dir, "workflows");
            ConfigurationFake.Values["LogDirectory"] = Dir;
            ConfigurationFake.Values["TempDirectory"] = Dir;
            ConfigurationFake.Values["CurrentProfile"] = "default";
            // Disk clean-up off, so that the tests can read the genotyping tables: with the
            // program's default preferences (clean-up on, "reduce genotyping batch size" on) the
            // genotyping writes the genotype matrix only.
            ConfigurationFake.Values["DiskCleanup"] = false;
            Logging = Fake<ILoggingService>.Create(out var logging);
            logging.Values["Error"] = (Action<object>)(e => LoggedErrors.Add(e.ToString()));

            // The readers that the workflows resolve, registered as the programs register them.
            Bootstrapper.Container.RegisterType<IQCResultTextTableReader, QCResultTextTableReader>();
            Bootstrapper.Container.RegisterType<ICNReportTextTableReader, CNReportTextTableReader>();
            Bootstrapper.Container.RegisterType<IIDFilterTableReader, IDFilterTableReader>();
            Bootstrapper.Container.RegisterType<IProbesetIdTextTableReader, ProbesetIdTextTableReader>();
            Bootstrapper.Container.RegisterType<ICelFilesTextTableReader, CelFilesTextTableReader>();
            Bootstrapper.Container.RegisterType<ISampleInfoBinaryTableReader, SampleInfoBinaryTableReader>();
            Bootstrapper.Container.RegisterType<IBinaryTableReader, BinaryTableReader>();

            WriteLibrary();
            Analysis = new AnalysisConfiguration
            {
                Name = "Chip.r1", ArrayType = Chip,
                Steps = new List<Step>
                {
                    new Step { Name = "sample_qc", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomQC1.apt2.xml" } } },
                    new Step { Name = "probeset_genotyping", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomGT1.apt2.xml" } } },
                    new Step { Name = "cn_genotyping", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomGT1.apt2.xml" } } },
                    new Step { Name = "copy_number_discovery", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomCN.apt2.xml" } } },
                    new Step { Name = "copy_number_fixed", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomCN.apt2.xml" } } },
                    new Step { Name = "ref_check", AnalysisFiles = new List<AnalysisFile>
                    {
                        new AnalysisFile { Name = "ps-summarisation-arg-file", FileName = Chip + ".ProbeSetSummarisation.apt2.xml" },
                        new AnalysisFile { Name = "cn-arg-file", FileName = Chip + ".AxiomCN.apt2.xml" }
                    } },
                    new Step { Name = "initial_copynumber_ref_creation", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomCN.apt2.xml" } } },
                    new Step { Name = "best_practices_copynumber_ref_creation", AnalysisFiles = new List<AnalysisFile>
                    {
                        new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomCN.apt2.xml" }, new AnalysisFile { Name = "reference-file", FileName = Chip + ".cn_models" }
                    } },
                    new Step { Name = "copynumber_ref_file", AnalysisFiles = new List<AnalysisFile> { new AnalysisFile { Name = "arg-file", FileName = Chip + ".AxiomGT1.apt2.xml" } } }
                },
                // The programs of the copy-number workflows, named by the analysis configuration.
                Workflows = new List<WorkflowMode>
                {
                    Mode("copy_number_discovery", "apt-genotype-axiom.exe", "apt-copynumber-axiom-hmm.exe"),
                    Mode("copy_number_fixed", "apt-genotype-axiom.exe", "apt-copynumber-axiom-cnvmix.exe"),
                    Mode("copynumber_ref_creation", "apt-copynumber-axiom-ref.exe")
                }
            };
            AddThresholds("sample_qc", ("axiom_dishqc_DQC", "0.82"), ("qc_call_rate", "97"), ("plate_qc_percentsamplespassed", "50"), ("plate_qc_averagecallrate", "90"));
            AddThresholds("snp_qc", ("cr-cutoff", "95"), ("fld-cutoff", "3.6"), ("het-so-cutoff", "-0.1"), ("hom-ro-cutoff", "0.3"));
        }

        public void Dispose()
        {
            for (int i = 0; ; i++)
            {
                try { Directory.Delete(Dir, true); return; }
                catch (IOException) when (i < 5) { Thread.Sleep(200); }
            }
        }

        public void AddThresholds(string category, params (string Name, string Value)[] thresholds)
        {
            var step = Thresholds.Categories.FirstOrDefault(c => c.Name == category);
            if (step == null) Thresholds.Categories.Add(step = new ThresholdStep { Name = category });
            step.Thresholds.AddRange(thresholds.Select(t => new Threshold { Name = t.Name, DataType = "float", Value = t.Value, Operand = "≥" }));
        }

        /// <summary>
        /// Turns on the advanced plate normalization (probeset_genotyping's do-plate-norm), with
        /// the library's plate-norm genotyping arg-file and, where given, multi_plate_norm's
        /// min-plate-samples.
        /// </summary>
        public void EnablePlateNorm(string minPlateSamples = null)
        {
            Write(Chip + ".AxiomGT1.PlateNorm.apt2.xml", Xml(("chip-type", Chip), ("analysis-name", "PlateNorm")));
            Analysis.Steps.Single(s => s.Name == "probeset_genotyping").AnalysisFiles.AddRange(new[]
            {
                new AnalysisFile { Name = "do-plate-norm", IsChecked = true }, new AnalysisFile { Name = "norm-arg-file", FileName = Chip + ".AxiomGT1.PlateNorm.apt2.xml" }
            });
            if (minPlateSamples != null)
                AddThresholds("multi_plate_norm", ("min-plate-samples", minPlateSamples));
        }

        private void Write(string name, params string[] lines) => File.WriteAllLines(Path.Combine(Library, name), lines);

        private static string Xml(params (string Name, string Value)[] parameters) =>
            "<ParameterSet><Parameters>" + string.Concat(parameters.Select(p => "<Parameter name=\"" + p.Name + "\" currentValue=\"" + p.Value + "\"/>")) + "</Parameters></ParameterSet>";

        /// <summary>The probeset design: probeset i has its A probe at 2i-1 and its B probe at 2i.</summary>
        private void WriteLibrary()
        {
            var pgf = new List<string> { "#%chip_type=" + Chip, "#%header0=probeset_id\ttype", "#%header1=\tatom_id", "#%header2=\t\tprobe_id\ttype" };
            for (int i = 0; i < Probesets.Length; i++)
                pgf.AddRange(new[] { Probesets[i] + (Probesets[i].StartsWith("DQC") ? "\tdqc" : "\tgenotyping"), "\t" + (2 * i + 1), "\t\t" + (2 * i + 1) + "\tpm:at", "\t" + (2 * i + 2), "\t\t" + (2 * i + 2) + "\tpm:at" });
            Write(Chip + ".r1.pgf", pgf.ToArray());
            Write(Chip + ".cn_regions.txt", new[] { "cn_region\tprobeset_id", "R1\tAX-1", "R1\tAX-2", "R1\tAX-3", "R2\tAX-4", "R2\tAX-5", "R2\tAX-6" });
            Write(Chip + ".specialSNPs", new[] { "#%chip_type=" + Chip, "probeset_id\tchr\tcopy_male\tcopy_female", "AX-X1\tX\t1\t2", "AX-X2\tX\t1\t2" });
            foreach (var (file, name) in new[] { ("AxiomGT1.apt2.xml", "AxiomGT1"), ("AxiomQC1.apt2.xml", "GenotypingQC"), ("AxiomSS1.apt2.xml", "AxiomSS1") })
                Write(Chip + "." + file, Xml(("chip-type", Chip), ("analysis-name", name), ("pgf-file", Chip + ".r1.pgf")));
            // The copy-number programs call the regions of the region file; the library reference
            // is a reference model as the reference program of the stand-in writes it (median
            // signal a probeset).
            Write(Chip + ".AxiomCN.apt2.xml", Xml(("chip-type", Chip), ("pgf-file", Chip + ".r1.pgf"), ("cn-region-file", Chip + ".cn_regions.txt")));
            Write(Chip + ".ProbeSetSummarisation.apt2.xml", Xml(("chip-type", Chip), ("analysis-name", "ProbeSetSummarisation"), ("pgf-file", Chip + ".r1.pgf"), ("summary-only", "true")));
            AptStandIn.CopyNumber.WriteReference(Path.Combine(Library, Chip + ".cn_models"), Probesets.Take(12).ToList(), Enumerable.Repeat(2200.0, 12).ToList(), new string[0]);
            Write(Chip + ".apt-geno-qc.AxiomQC1.xml", Xml(("chip-type", Chip), ("pgf-file", Chip + ".r1.pgf")));
        }

        /// <summary>
        /// Writes a CEL file whose genotypes are given one letter a probeset (A = AA, H = AB,
        /// B = BB, N = alleles not separated, Q = a clean dish QC probeset, O = an off-target
        /// variant: little signal on both alleles, a = AA on one copy), with the plate barcode
        /// and well in its header; bScale scales the B allele intensities (a plate effect).
        /// </summary>
        public string AddCel(string name, string genotypes, string plate = "P1", string well = null, float bScale = 1)
        {
            string path = Path.Combine(Dir, "cels", name + ".CEL");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var parent = new DataHeader("zensaro-calvin-scan-acquisition", Guid.NewGuid().ToString(), "2024-01-02T03:04:05Z", "en-US");
            parent.Parameters.Add(new StringParameter("zensaro-array-type", CalvinType.WString, Chip, 64));
            parent.Parameters.Add(new StringParameter("zensaro-plate-barcode", CalvinType.WString, plate, 64));
            parent.Parameters.Add(new StringParameter("zensaro-plate-peg-wellposition", CalvinType.WString, well ?? "A" + (Cels.Count + 1).ToString("00"), 16));
            parent.Parameters.Add(new StringParameter("zensaro-array-id", CalvinType.WString, "array-" + name, 64));
            var header = new DataHeader("zensaro-calvin-intensity", Guid.NewGuid().ToString(), "2024-01-02T03:04:05Z", "en-US");
            header.ParentDataHeaders.Add(parent);
            var column = new FloatColumn("Intensity", 4);
            using (var file = File.Create(path))
            {
                CalvinProcessor processor = CalvinProcessor.CreateCalvinData(file, header);
                if (genotypes != null)
                {
                    using (IDataSetCursor cursor = processor.CreateDataSet("Default Group", "Intensity", new IParameter[0], new IColumn[] { column }))
                    {
                        foreach (char g in genotypes)
                        {
                            cursor.AppendRow(); cursor.SetColumnValue(column, Signals[g].A);
                            cursor.AppendRow(); cursor.SetColumnValue(column, Signals[g].B * bScale);
                        }
                    }
                }
            }
            Cels.Add(path);
            _samples.Add((name, genotypes, parent.Parameters.Single(p => p.Name == "zensaro-plate-peg-wellposition").ValueString));
            return path;
        }

        /// <summary>Four good samples (two female: heterozygous on chrX) and, with a failing one, a sample whose alleles do not separate.</summary>
        public void AddStandardCels(bool withFailingSample = true)
        {
            AddCel("s1", "AAHBBAHHAB" + "HA" + "QQ");
            AddCel("s2", "AHHBAABHAB" + "AA" + "QQ");
            AddCel("s3", "BHABBAHHBB" + "HH" + "QQ");
            AddCel("s4", "AAHBABHAAO" + "BB" + "QQ");
            if (withFailingSample)
                AddCel("bad", "AAHBABHAAB" + "BB" + "NN");
        }

        /// <summary>
        /// A batch for the copy-number workflows: the four good samples and "del", which has one
        /// copy of AX-1 to AX-3 (region R1), with the CN sample QC thresholds.
        /// </summary>
        public static WorkflowBatch CopyNumberBatch()
        {
            var batch = new WorkflowBatch();
            batch.AddStandardCels(false);
            batch.AddCel("del", "aaaBABHAAB" + "BB" + "QQ");
            batch.AddThresholds("cn_sample_qc", ("mapd-max", "0.35"), ("waviness-sd-max", "0.1"));
            return batch;
        }

        /// <summary>
        /// The library files of the copy-number reference workflows, from the CEL files added so
        /// far: the signature SNP references (each sample's own genotypes at AX-1 to AX-10, codes
        /// 0 AA, 1 AB, 2 BB), the reference plate map (each sample in its well), the reference
        /// region calls (two copies of R1 and R2), the region settings and the model template
        /// (HDF5) naming R1 and R2.
        /// </summary>
        public void WriteCopyNumberReferenceLibrary(int minPassedSamples)
        {
            var samples = _samples.Where(x => x.Genotypes != null).ToList();
            Write(Chip + ".signatureSNPs.refs.txt", new[] { "#%chip_type=" + Chip, "design\tprobeset_id\t" + string.Join("\t", samples.Select(x => x.Name)) }
                .Concat(Enumerable.Range(0, 10).Select(i => "d\t" + Probesets[i] + "\t" + string.Join("\t", samples.Select(x => "ABH".IndexOf(char.ToUpper(x.Genotypes[i])) switch { 0 => "0", 1 => "2", _ => "1" }))))
                .ToArray());
            Write(Chip + ".plate_map.txt", new[] { "sample_name\tplate_name\twell" }.Concat(samples.Select(x => x.Name + "\tP1\t" + x.Well)).ToArray());
            Write(Chip + ".cn_region_refsettings", "CN_Region\tnormal_cn_state\tmin_count_normal_cn_state", "R1\t2\t2", "R2\t2\t2");
            Write(Chip + ".cn_region_refcalls", new[] { "sample_name\tCN_Region\tCN_State" }.Concat(samples.SelectMany(x => new[] { x.Name + "\tR1\t2", x.Name + "\tR2\t2" })).ToArray());
            // The library's copy-number model template (an HDF5 reference model): its parameters
            // and the regions it models (AxiomCNLibraryData/VCFannotations, ID).
            var template = H5F.create(Path.Combine(Library, Chip + ".cn_models_template"), H5F.CreateMode.ACC_TRUNC);
            AptStandIn.Hdf5Table.WriteTable(template, "Parameters", new[] { ("Parameter", "s64") }, new object[] { "chip-type=" + Chip });
            var group = H5G.create(template, "AxiomCNLibraryData");
            AptStandIn.Hdf5Table.WriteTable(group, "VCFannotations", new[] { ("ID", "s16") }, new object[] { "R1" }, new object[] { "R2" });
            H5G.close(group);
            H5F.close(template);
            ConfigurationFake.Values["GetWorkflowSettings"] = new WorkflowSettings { CNRefSettings = new CNRefCreationWorkflowSettings { MinPassedSamplesCount = minPassedSamples } };
        }

        /// <summary>
        /// Files that one step writes as "Folder\file" and a later step reads from the folder
        /// (the CEL headers that the service writes, the reference CEL list of the temporary
        /// reference): one file on Windows, two names here. The name in the folder is made a
        /// link to the other name before the run.
        /// </summary>
        public void ShareFilesWithTheReferenceSteps(IWorkflowInfo workflow) =>
            ShareFiles(workflow, "AxiomAnalysisSuiteData\\cel_headers.txt", "CNRef\\cn_ref_cel_files.txt");

        public void ShareFiles(IWorkflowInfo workflow, params string[] names)
        {
            foreach (string name in names)
            {
                string inFolder = Path.Combine(workflow.OutputPath, name.Replace('\\', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(inFolder));
                File.CreateSymbolicLink(inFolder, Path.Combine(workflow.OutputPath, name));
            }
        }

        public WorkflowService Service()
        {
            // The dialog service is asked only about a batch locked by another program.
            return new WorkflowService(Configuration, Logging, null);
        }

        public IArrayType ArrayType()
        {
            var arrayType = Fake<IArrayType>.Create(out var fake);
            fake.Values["ArrayTypeName"] = Chip;
            fake.Values["PackageName"] = Chip + "_pkg";
            fake.Values["DisplayName"] = Chip;
            return arrayType;
        }

        public static WorkflowMode Mode(string name, params string[] algorithms) =>
            new WorkflowMode { WorkflowName = name, DisplayName = name, HasWorkflowKeys = true, Algorithms = algorithms.ToList(), DiskCleanup = new List<string>() };

        /// <summary>Creates the workflow through the service, as the New Analysis page does.</summary>
        public IWorkflowInfo Create(WorkflowService service, WorkflowMode mode, string output = null, string sourceBatch = null, string referenceName = null)
        {
            output = output ?? Output;
            return service.CreateWorkflow(Guid.NewGuid(), Path.GetFileName(output), ArrayType(), mode, output, output, Cels.ToList(), Analysis, Thresholds,
                Library, false, null, null, null, Guid.NewGuid(), sourceBatch, referenceName);
        }

        /// <summary>Starts the workflow and waits until it has ended (Finished, Error or Aborted).</summary>
        public static void RunToEnd(WorkflowService service, IWorkflowInfo workflow, int timeoutSeconds = 120)
        {
            service.StartWorkflow(workflow);
            var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!(workflow.Status == WorkflowStatus.Finished || workflow.Status == WorkflowStatus.Error || workflow.Status == WorkflowStatus.Aborted))
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("The workflow did not end: " + workflow.Status + " " + workflow.Message);
                Thread.Sleep(100);
            }
            // The service's completion (lock release, queue) follows the final status.
            Thread.Sleep(300);
        }

        /// <summary>Runs a workflow of the mode into Output, as RunToEnd does, and asserts that it finished; returns the workflow.</summary>
        public IWorkflowInfo RunFinished(string mode)
        {
            var service = Service();
            var workflow = Create(service, Mode(mode));
            RunToEnd(service, workflow);
            Xunit.Assert.True(workflow.Status == WorkflowStatus.Finished, workflow.Status + ": " + workflow.Message + string.Join("\n", LoggedErrors));
            return workflow;
        }

        /// <summary>
        /// The workflow that the viewer builds for a reanalysis of the batch (WorkflowInfo over
        /// the batch folder as its suitcase), as AGATHAAnalysisResultVM does.
        /// </summary>
        public WorkflowInfo Reanalysis(IAnalysisResult result, WorkflowType type)
        {
            return new WorkflowInfo(Path.Combine(Dir, "reanalysis-" + type + ".workflowInfo"), result.BatchName, result.ChipType, result.WorkflowGuid,
                result.ArrayTypeName, result.ArrayTypePackageName, WorkflowMode.FromLegacy(type), result.FilePath, result.FilePath, Library,
                result.Profile, Cels.ToList(), Analysis, Thresholds, Configuration, true, result.FilePath, result.ArrayDisplayName,
                result.ArrayCategory, null, null, result.BatchId, false, true, null);
        }

        public string OutputFile(string name) => Path.Combine(Output, name);

        public string[] Lines(string name) => File.ReadAllLines(OutputFile(name));
    }
}
