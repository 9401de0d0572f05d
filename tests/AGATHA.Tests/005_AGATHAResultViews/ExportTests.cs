using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_ResultViews.AlleleTranslation;
using AGATHA_ResultViews.FormatResults.GenotypeExport;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.BAlleleFrequency;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_Services;
using DataAccess;
using DataAccess.Services;
using DataAccess.TextFile;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The exports of the viewer that run an analysis program with a command line (genotype
    /// export, batch allele consistency, allele translation), run against the stand-in programs
    /// that the build puts beside the tests. The dialogs report progress through IDialogService,
    /// which names WPF types and so has no stand-in here: the tests take the command line that
    /// each dialog builds and run it with APT2EngineHandler, as the dialog does.
    /// </summary>
    [Collection(GenotypedBatchCollection.Name)]
    public class ExportTests
    {
        private readonly GenotypedBatch _fixture;
        private readonly ILoggingService _logging;

        public ExportTests(GenotypedBatch fixture)
        {
            _fixture = fixture;
            _logging = Fake<ILoggingService>.Create(out _);
        }

        /// <summary>The batch's calls file: its sample columns and its probesets.</summary>
        private string[] CallsLines() => File.ReadAllLines(_fixture.Batch.OutputFile("AxiomGT1.calls.txt")).Where(l => !l.StartsWith("#")).ToArray();

        private string[] Samples() => CallsLines()[0].Split('\t').Skip(1).ToArray();

        private string[] Probesets() => CallsLines().Skip(1).Select(l => l.Split('\t')[0]).ToArray();

        /// <summary>The sample tab of the viewer over the batch's samples, the first two selected.</summary>
        private ISampleTableTabVM SampleTab()
        {
            var rows = Samples().Select((id, i) => new RowVM(id, i) { IsSelected = i < 2 }).ToArray();
            var table = Fake<ISampleTableVM>.Create(out var tableFake);
            tableFake.Values["FullCollection"] = rows;
            tableFake.Values["AllColumns"] = new ObservableCollection<ColumnVM>();
            var tab = Fake<ISampleTableTabVM>.Create(out var tabFake);
            tabFake.Values["Table"] = table;
            return tab;
        }

        private static T Call<T>(object target, string method, params object[] args) =>
            (T)target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>Runs a program from beside the tests, quoted as the dialogs quote it.</summary>
        private static ExecutionStatus Run(string program, string commandLine) =>
            new APT2EngineHandler().RunApt2Exe("\"" + Path.Combine(new DirectoryService().BaseDirectory, program) + "\"", commandLine, true);

        /// <summary>
        /// The export dialog's view model, built by its constructor up to the point where it first
        /// reaches its pedigree view (a WPF control, which does not load here): the batch, the
        /// annotation selector and the first file format (TXT) are set by then.
        /// </summary>
        private static FormatResultsVM PartlyBuilt(params object[] args)
        {
            var vm = (FormatResultsVM)RuntimeHelpers.GetUninitializedObject(typeof(FormatResultsVM));
            var error = Assert.Throws<TargetInvocationException>(() => typeof(FormatResultsVM).GetConstructors().Single().Invoke(vm, args));
            Assert.IsType<FileNotFoundException>(error.InnerException);
            Assert.Equal(FileFormat.Txt, vm.CurrentFileFormat);
            return vm;
        }

        /// <summary>Chooses a file format; the setter sets the format and its extension before it reaches the pedigree view.</summary>
        private static void SetFormat(FormatResultsVM vm, FileFormat format)
        {
            try { vm.CurrentFileFormat = format; }
            catch (FileNotFoundException) { }
        }

        [Fact]
        public void GenotypeExportWritesTxtVcfAndPlinkFiles()
        {
            string folder = _fixture.NewFolder("export");
            string list = Path.Combine(folder, "list.ps");
            File.WriteAllLines(list, new[] { "probeset_id" }.Concat(Probesets().Take(3)));
            using (var result = _fixture.Open())
            {
                var configuration = Fake<IConfigurationService>.Create(out var config);
                config.Values["ExportPath"] = folder;
                var snpTable = Fake<ITableVM>.Create(out var snpFake);
                snpFake.Values["AllColumns"] = new ObservableCollection<ColumnVM>();
                var vm = PartlyBuilt(null, configuration, null, _logging, snpTable, result, SampleTab(), new DirectoryService(), new FileService());
                vm.OutputFolder = folder;
                vm.OutputName = "export";
                vm.CurrentCallFormat = FormatResultsVM.CallFormats.call_codes;

                string command = Call<string>(vm, "FormatCmd_Txt");
                Assert.StartsWith("--batch-folder " + result.FilePath + " --log-file " + Path.Combine(folder, "export.log") + " --export-txt-file " + Path.Combine(folder, "export.txt"), command);
                Assert.Contains("--export-call-format call_code", command);
                Assert.Equal(ExecutionStatus.Success, Run("apt-format-result.exe", command));
                // Every probeset of every sample, as the numeric call codes of the batch.
                Assert.Equal(CallsLines(), File.ReadAllLines(Path.Combine(folder, "export.txt")).Where(l => !l.StartsWith("#")));
                Assert.True(File.Exists(Path.Combine(folder, "export.log")));

                SetFormat(vm, FileFormat.Vcf);
                vm.SnpListFile = list;
                command = Call<string>(vm, "FormatCmd_Vcf");
                Assert.Contains("--export-vcf-file " + Path.Combine(folder, "export.vcf") + " ", command);
                Assert.Contains("--snp-list-file " + list, command);
                Assert.Equal(ExecutionStatus.Success, Run("apt-format-result.exe", command));
                string[] vcf = File.ReadAllLines(Path.Combine(folder, "export.vcf"));
                Assert.Equal(Samples(), vcf.Single(l => l.StartsWith("#CHROM")).Split('\t').Skip(9));
                Assert.Equal(Probesets().Take(3), vcf.Where(l => !l.StartsWith("#")).Select(l => l.Split('\t')[2]));

                SetFormat(vm, FileFormat.Plink);
                vm.SnpListFile = null;
                command = Call<string>(vm, "FormatCmd_Ped");
                Assert.Contains("--export-plink-file " + Path.Combine(folder, "export") + " ", command);
                Assert.EndsWith(" --plink-sort-by-chrpos", command);
                Assert.Equal(ExecutionStatus.Success, Run("apt-format-result.exe", command));
                Assert.Equal(Samples().Length, File.ReadAllLines(Path.Combine(folder, "export.ped")).Length);
                Assert.Equal(Probesets(), File.ReadAllLines(Path.Combine(folder, "export.map")).Select(l => l.Split('\t')[1]));
            }
        }

        [Fact]
        public void AFailedExportRunReportsTheProgramsError()
        {
            string folder = _fixture.NewFolder("export-failed");
            var errors = new List<string>();
            var handler = new APT2EngineHandler();
            handler.ErrorStatusMessage += (sender, e) => errors.Add(e.Message);
            // A batch folder without calls: the program stops with a fatal error.
            var status = handler.RunApt2Exe(Path.Combine(new DirectoryService().BaseDirectory, "apt-format-result.exe"),
                "--batch-folder " + folder + " --log-file " + Path.Combine(folder, "x.log") + " --export-txt-file " + Path.Combine(folder, "x.txt"));
            Assert.Equal(ExecutionStatus.Failed, status);
            Assert.Single(errors);
            Assert.StartsWith("FATAL ERROR:", errors[0]);
            Assert.False(File.Exists(Path.Combine(folder, "x.txt")));
        }

        [Fact]
        public void BatchAlleleConsistencyComparesWithTheOtherBatch()
        {
            // The other batch: the same calls, except that its first probeset is called BB in
            // every sample.
            string other = _fixture.NewFolder("other-batch");
            string[] calls = File.ReadAllLines(_fixture.Batch.OutputFile("AxiomGT1.calls.txt"));
            int first = Array.FindIndex(calls, l => !l.StartsWith("#")) + 1;
            string[] cells = calls[first].Split('\t');
            calls[first] = string.Join("\t", new[] { cells[0] }.Concat(cells.Skip(1).Select(_ => "2")));
            File.WriteAllLines(Path.Combine(other, "AxiomGT1.calls.txt"), calls);

            using (var result = _fixture.Open())
            {
                // Its constructor insists on a dialog service; the dialog's own state is set as
                // the constructor sets it.
                var vm = (CreateBAlleleFrequencyTestDialogVM)RuntimeHelpers.GetUninitializedObject(typeof(CreateBAlleleFrequencyTestDialogVM));
                typeof(CreateBAlleleFrequencyTestDialogVM).GetField("_result", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, result);
                typeof(CreateBAlleleFrequencyTestDialogVM).GetField("_probesets", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, Probesets().Take(4).ToList());
                typeof(CreateBAlleleFrequencyTestDialogVM).GetProperty("OutputFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, Path.Combine(result.FilePath, "QC"));
                vm.OtherBatchFolder = other;
                vm.CurrentSNPSet = CreateBAlleleFrequencyTestDialogVM.SNPSet.SNPsInTable;

                string command = Call<string>(vm, "FormatCmd");
                Assert.Equal("--log-file " + vm.LogFilename + " --batch-folder-casecontrol " + result.FilePath + " --batch-folder-case " + other +
                             " --pid-file " + Path.Combine(result.FilePath, "Temp", "snpsummary_table_probesets.txt") + " --output-dir " + Path.Combine(result.FilePath, "QC"), command);
                Assert.Equal(ExecutionStatus.Success, Run("ps-bac.exe", command));

                // The probesets of the table only; the first one, changed in the other batch, fails.
                using (var reader = new BAlleleFrequencyTestTextTableReader())
                {
                    reader.Initialize(result.GetStreamByName(@"QC\BAC_test.txt"));
                    int column = reader.Columns.Single(c => c.Name == "passBACTest").ColumnIndex;
                    var pass = new Dictionary<string, string>();
                    while (reader.MoveNext())
                        pass[reader.Current.ID] = (string)reader.Current.ColumnValues[column];
                    Assert.Equal(Probesets().Take(4), pass.Keys);
                    Assert.Equal("fail", pass[cells[0]]);
                }
                Assert.True(File.Exists(vm.LogFilename));
            }
        }

        [Fact]
        public void AlleleTranslationJobFileIsReadByTheTranslationProgram()
        {
            string library = _fixture.NewFolder("translation-lib");
            string output = _fixture.NewFolder("translation-out");
            string[] probesets = Probesets();
            File.WriteAllLines(Path.Combine(library, "Chip.translation"), new[] { "probeset_id\tGene", probesets[0] + "\tGENE1", probesets[1] + "\tGENE1", probesets[2] + "\tGENE2" });
            var libraryService = Fake<ILibraryService>.Create(out var lib);
            lib.Values["GetAlleleTranslationAnnotations"] = (Func<string, IEnumerable<string>>)(p => new[] { "Chip.annot.db" });
            lib.Values["GetAlleleTranslationTranslations"] = (Func<string, IEnumerable<string>>)(p => new[] { "Chip.translation" });
            lib.Values["GetAlleleTranslationMetabolizers"] = (Func<string, IEnumerable<string>>)(p => new string[0]);
            lib.Values["GetPathByPackage"] = (Func<string, string>)(p => library);
            var configuration = Fake<IConfigurationService>.Create(out var config);
            config.Values["ExportPath"] = output;

            using (var result = _fixture.Open())
            {
                var vm = new AlleleTranslationVM(configuration, null, _logging, libraryService, result, SampleTab());
                string jobOrder = Path.Combine(output, "AlleleTranslation.APT2Input");
                string exe = Path.Combine(AppContext.BaseDirectory, "apt-allele-translation.exe");
                Assert.True(vm.CreateJOFile(jobOrder, exe, null, Path.Combine(library, "Chip.translation"), Path.Combine(library, "Chip.annot.db"),
                    "run1", "true", output, null, Path.Combine(output, "run1.log")));

                var parameters = XDocument.Load(jobOrder).Descendants("Parameter").ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("currentValue"));
                Assert.Equal(result.DirectoryPath, parameters["batch-folder"]);
                Assert.Equal(library, parameters["analysis-files-path"]);
                Assert.Equal("true", parameters["first-named-haplotype-only"]);
                Assert.False(parameters.ContainsKey("metabolizer-file"));

                string command = Call<string>(vm, "GetFormattedCommandLine", jobOrder, Path.Combine(output, "run1.log"));
                Assert.Equal(ExecutionStatus.Success, Run("apt-allele-translation.exe", command));
            }

            string[] report = File.ReadAllLines(Path.Combine(output, "run1_translation_report.txt"));
            // One line per sample and gene: two genes for each sample of the batch.
            Assert.Equal(1 + Samples().Length * 2, report.Length);
            Assert.True(File.Exists(Path.Combine(output, "run1.log")));
        }
    }
}
