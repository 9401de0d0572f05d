/*
 * Rebuilds the viewer's type registrations without starting the WPF app. It reads App.xaml.cs as
 * text, turns each short type name in a RegisterTypeIfMissing call into a loaded type, and
 * registers the pair in the shared Bootstrapper container. It then resolves readers from that
 * container and checks what they read from a finished workflow batch. The last test feeds
 * in-memory tables to a LinkTableReader to show how rows whose key matches nothing are filled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AGATHA.Tests.Workflows;
using AGATHA_Library;
using AGATHA_ResultViews.Analysis;
using AGATHA_Services;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.TextFile;
using Unity;
using Xunit;

namespace AGATHA.Tests.AGATHAViewerTests
{
    /// <summary>
    /// The viewer opens a batch (App -> Viewer.Load -> AGATHAAnalysisResultVM), whose tabs read the
    /// batch through the readers that App.RegisterTypes registers in the Bootstrapper container.
    /// App is a WPF application (PrismApplication), which does not load here, so the registrations
    /// are taken from the list in its RegisterTypes, with its rules (the first registration of an
    /// interface stands; true registers a singleton).
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// The container is static and shared. Without this lock, two callers could both pass the
        /// IsRegistered check and register the same interface twice.
        /// </summary>
        private static readonly object RegistrationLock = new object();

        internal static void RegisterViewerTypes()
        {
            // Walks up from the test binaries until a folder holds the viewer source. If no
            // ancestor holds it, Parent becomes null at the root and the loop throws.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "009_AGATHAViewer", "src", "App.xaml.cs")))
                dir = dir.Parent;
            var source = File.ReadAllText(Path.Combine(dir.FullName, "009_AGATHAViewer", "src", "App.xaml.cs"));

            // Multiline lets ^ match at the start of every line. The captured namespaces are used
            // to turn the short names in typeof(...) into full names.
            var namespaces = Regex.Matches(source, @"^using ([\w.]+);", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            var assemblies = new[] { typeof(Bootstrapper).Assembly, typeof(AnalysisResult).Assembly, typeof(ConfigurationService).Assembly, typeof(AGATHAAnalysisResultVMFactory).Assembly };
            // A type that does not load here because it uses WPF (the dialog service) is left
            // out with its registration.
            Type Find(string name)
            {
                // Every namespace is tried in every assembly. GetType returns null on a miss, and
                // Distinct removes the same type found more than once.
                var types = namespaces.SelectMany(ns => assemblies.Select(a => a.GetType(ns + "." + name))).Where(t => t != null).Distinct().ToList();
                // More than one match means the short name is ambiguous, and the test fails
                // instead of picking one.
                Assert.True(types.Count <= 1, name + " names " + types.Count + " types");
                return types.FirstOrDefault();
            }

            // Group 1 is the interface, group 2 the implementation, and group 3 the singleton
            // flag. The pattern needs the exact ", " spacing used in App.
            var registrations = Regex.Matches(source, @"RegisterTypeIfMissing\(typeof\((\w+)\), typeof\((\w+)\), (true|false)\)");
            // If App's formatting stopped matching the pattern, too few calls would be found and
            // the test fails here instead of registering almost nothing.
            Assert.True(registrations.Count > 60);
            lock (RegistrationLock)
            {
                foreach (Match registration in registrations)
                {
                    Type from = Find(registration.Groups[1].Value), to = Find(registration.Groups[2].Value);
                    if (from == null || to == null) continue;
                    Assert.True(from.IsAssignableFrom(to), to + " is no " + from);
                    // As in App, the first registration stands, so calling this again from another
                    // test changes nothing.
                    if (Bootstrapper.Container.IsRegistered(from)) continue;
                    if (registration.Groups[3].Value == "true")
                        Bootstrapper.Container.RegisterSingleton(from, to);
                    else
                        Bootstrapper.Container.RegisterType(from, to);
                }
            }
        }

        /// <summary>
        /// The IStreamInitialize constraint provides Initialize(Stream). The batch part is opened
        /// and handed to a reader resolved from the container.
        /// </summary>
        private static T Read<T>(WorkflowBatch batch, string part) where T : IStreamInitialize
        {
            var reader = Bootstrapper.Resolve<T>();
            reader.Initialize(File.OpenRead(batch.OutputFile(part)));
            return reader;
        }

        /// <summary>
        /// Single throws unless exactly one row has the ID and one column has the name. The
        /// column's ColumnIndex is its position in each row's ColumnValues.
        /// </summary>
        private static object Value(ITableReaderEx reader, string id, string column) =>
            reader.Rows.Single(r => r.ID == id).ColumnValues[reader.Columns.Single(c => c.Name == column).ColumnIndex];

        [Fact]
        public void TheViewersReadersReadTheSamplesProbesetsAndQcOfABatchThatAWorkflowMade()
        {
            using (var batch = new WorkflowBatch())
            {
                batch.AddStandardCels();
                batch.RunFinished("automated_qc");

                // Registration comes after the run, and every reader below is resolved through it.
                RegisterViewerTypes();

                // The sample table: the batch's samples with their plate, and their dish QC.
                using (var samples = Bootstrapper.Resolve<ISampleInfoBinaryTableReader>())
                {
                    samples.Initialize(File.OpenRead(batch.OutputFile(@"AxiomAnalysisSuiteData\sample_info.bin")));
                    Assert.Equal(new[] { "s1.CEL", "s2.CEL", "s3.CEL", "s4.CEL", "bad.CEL" }, samples.AsEnumerable().Select(r => r.ID).ToArray());
                }
                using (var qc = Read<IQCResultTextTableReader>(batch, @"QC\Geno-qcResults.txt"))
                {
                    // Unboxing needs the stored value to be a float. s1 and bad.CEL fall on
                    // opposite sides of the same 0.82 cut.
                    Assert.True((float)Value(qc, "s1.CEL", "axiom_dishqc_DQC") >= 0.82f);
                    Assert.True((float)Value(qc, "bad.CEL", "axiom_dishqc_DQC") < 0.82f);
                }

                // The probeset summary: the SNP QC metrics and classes.
                using (var probesets = Read<ISNPPerformanceTextTableReader>(batch, @"SNPolisher\Ps.performance.txt"))
                {
                    Assert.Equal(WorkflowBatch.Probesets.Take(12), probesets.Rows.Select(r => r.ID));
                    // Assert.Equal compares as object here, so the cell must hold a boxed float
                    // equal to 100.
                    Assert.Equal(100f, Value(probesets, "AX-2", "CR"));
                    Assert.Equal("NoMinorHom", Value(probesets, "AX-2", "ConversionType"));
                }

                // The plate QC: the plate passes with four of five samples, and each sample
                // reaches its plate's result through its plate barcode.
                using (var plates = Read<IPlateSummaryTableReader>(batch, @"QC\Plate_QCSummary.txt"))
                {
                    Assert.Equal("Pass", Value(plates, "P1", "plate_qc_result"));
                    // Four passing samples out of five gives 4 / 5 × 100 = 80.
                    Assert.Equal(80f, Value(plates, "P1", "plate_qc_percentsamplespassed"));
                }
                using (var barcodes = Read<IPlateBarcodeColumnFilterTableReader>(batch, @"AxiomAnalysisSuiteData\cel_headers.txt"))
                using (var results = Read<IPlateQCResultColumnFilterTableReader>(batch, @"QC\Plate_QCSummary.txt"))
                using (var link = Bootstrapper.Resolve<ILinkTableReader>())
                {
                    Assert.Equal(new[] { "zensaro-plate-barcode" }, barcodes.Columns.Select(c => c.Name));
                    Assert.Equal(new[] { "Result" }, results.Columns.Select(c => c.DisplayName));
                    // Each row of barcodes is matched on its plate barcode to a row of results.
                    // bad.CEL thereby shows its plate P1's Pass even though its own QC fell below
                    // the cut.
                    link.Initialize(barcodes, "zensaro-plate-barcode", results);
                    Assert.Equal("Pass", Value(link, "bad.CEL", "plate_qc_result"));
                }
            }
        }

        [Fact]
        public void ALinkToNoRowLeavesTheLinkedCellsEmpty()
        {
            var samples = new CelFilesTextTableReader();
            // a.CEL's plate is listed, P9 has no plate row, and c.CEL has an empty barcode.
            samples.Initialize(new MemoryStream(Encoding.UTF8.GetBytes("cel_files\tzensaro-plate-barcode\na.CEL\tP1\nb.CEL\tP9\nc.CEL\t\n")));
            var plates = new PlateSummaryTableReader();
            plates.Initialize(new MemoryStream(Encoding.UTF8.GetBytes("plate_barcode\tplate_qc_result\nP1\tFail\n")));

            var link = new LinkTableReader();
            link.Initialize(samples, "zensaro-plate-barcode", plates);

            // The link's columns are the left table's key column followed by the right table's
            // non-ID columns, and the ID column comes from the left table.
            Assert.Equal(new[] { "zensaro-plate-barcode", "plate_qc_result" }, link.Columns.Select(c => c.Name));
            Assert.Equal("cel_files", link.IDColumnName);
            Assert.Equal(new object[] { "P1", "Fail" }, link.Rows[0].ColumnValues);
            // When no plate row matches, the key value is kept and the linked cell is null; an
            // empty key behaves the same way.
            Assert.Equal(new object[] { "P9", null }, link.Rows[1].ColumnValues);
            Assert.Equal(new object[] { "", null }, link.Rows[2].ColumnValues);
        }
    }
}
