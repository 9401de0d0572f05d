using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AGATHA.Tests.Workflows;
using AGATHA_Library;
using AGATHA_ResultViews.Analysis;
using AGATHA_ResultViews.CNPlot;
using AGATHA_ResultViews.CNPlot.MegaRegion;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using AGATHA_ResultViews.Table.CNSegments;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.WholeGenomeView.Lib.Table;
using AxiomAPTAnalysisBL;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;
using Xunit;
using Zensaro.Data.Hdf5;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The CN tables of the result viewer (CN summary, region calls per sample), the data of the
    /// CN region and mega region plots and the CN plate QC, over a fixed-region batch that a
    /// workflow made; the CN discovery and LOH segments, and those of the whole genome view, over
    /// a copy-number discovery batch that a workflow made.
    /// </summary>
    public class CNTablesTests : CNTestBase, IClassFixture<CopyNumberDiscoveryBatch>
    {
        private readonly CopyNumberDiscoveryBatch _discovery;

        public CNTablesTests(CopyNumberDiscoveryBatch discovery)
        {
            _discovery = discovery;
        }

        private static string[] Column(ITableReaderEx reader, string name)
        {
            var column = reader.Columns.Single(c => c.Name == name);
            return reader.Rows.Select(r => Convert.ToString(r.ColumnValues[column.ColumnIndex], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        private static string Row(ITableReaderEx reader, ITableRow row, params string[] names) =>
            string.Join(" ", names.Select(n => row.ColumnValues[reader.Columns.Single(c => c.Name == n).ColumnIndex]));

        /// <summary>
        /// A copy-number fixed-region batch that the workflow made with the stand-in (del.CEL has
        /// one copy of region R1, AX-1 to AX-3), read by the viewer's readers of its CN files.
        /// </summary>
        [Fact]
        public void FixedRegionBatch_IsReadByTheCNTablesMegaRegionAndPlateQC()
        {
            using (var batch = WorkflowBatch.CopyNumberBatch())
            {
                var workflow = batch.RunFinished("copy_number_fixed");

                using (var result = AnalysisResult.Open(batch.Output, null, true))
                {
                    // The CN summary: one row a region, with its sample counts as the numbers its colours read.
                    var summary = result.GetCNSummaryTableReader();
                    Assert.Equal(new[] { "R1", "R2" }, summary.Rows.Select(r => r.ID));
                    Assert.Equal(new object[] { 1f, 0f }, summary.Rows.Select(r => r.ColumnValues[summary.Columns.Single(c => c.Name == "Number of CN 1").ColumnIndex]));

                    // The region calls of the selected samples, with the ratio the CN plot plots as a number.
                    var segments = new CNSegmentsTableReader();
                    segments.Initialize(result, new List<string> { "del.CEL" });
                    Assert.Equal(new[] { "cel_files", "CN_Region", "CN_State", "MedianLog2Ratio" }, segments.Columns.Select(c => c.Name));
                    Assert.Equal(typeof(float), segments.Columns[3].Type);
                    Assert.Equal(new[] { "R1", "R2" }, Column(segments, "CN_Region"));
                    Assert.Equal(new[] { "1", "2" }, Column(segments, "CN_State"));

                    // The CN data export names its segments file after the one in the batch root.
                    Assert.Equal("AxiomCNVMix.cnsegments.txt", result.FirstPartThatExists("AxiomCN.cnsegments.txt", "AxiomCNVMix.cnsegments.txt"));

                    // The Mega Region plot places the regions by the region-info header lines.
                    var readHeader = typeof(AGATHAAnalysisResultVM).GetMethod("ReadHeader", BindingFlags.NonPublic | BindingFlags.Instance);
                    using (var reader = new StreamReader(Path.Combine(result.DirectoryPath, @"CNData\AxiomCNVMix.cnregioncalls.txt")))
                    {
                        var regions = (SimpleTable)readHeader.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(AGATHAAnalysisResultVM)), new object[] { reader });
                        Assert.Equal(new[] { "R1 1 1000", "R2 1 4000" }, regions.Rows.Select(r => r[0] + " " + r[1] + " " + r[2]));
                    }
                    var sampleTable = CreateFake<ITableVM>(out var fake);
                    var cels = batch.Cels.Select(Path.GetFileName).ToArray();
                    fake.Values["FullCollection"] = cels.Select((cel, i) => new RowVM(cel, i)).ToArray();
                    fake.Values["AllColumns"] = new ObservableCollection<ColumnVM> { new TextColumn("zensaro-plate-barcode", result, cels.Select(_ => "P1").ToArray()) };
                    var mega = new MegaRegionCNPlotTableReader();
                    mega.Initialize(result, sampleTable, new[] { "R1", "R2" });
                    // del.CEL's copy number differs between the regions.
                    Assert.Equal("N/A", Row(mega, mega.Rows.First(r => (string)r.ColumnValues[0] == "del.CEL"), "Sample_CN_State"));
                    Assert.Equal("2", Row(mega, mega.Rows.First(r => (string)r.ColumnValues[0] == "s1.CEL"), "Sample_CN_State"));

                    // The CN QC of each plate, in the Summary and as the plate QC summary of the
                    // CN step (an array of the category that the step writes it for).
                    var plates = new PlateSummaryCNMetricsTableReader();
                    plates.Initialize(File.OpenRead(Path.Combine(result.DirectoryPath, @"CNData\AxiomCNVMix.report.txt")), null, null);
                    Assert.Equal("P1", plates.Rows.Single().ID);
                    Assert.Equal(5, plates.Rows.Single().ColumnValues[0]);
                    workflow.AnalysisCategory = "cnvmix_gt";
                    WorkflowHelper.CreatePlatebarcodeToCnSummaryMap(workflow);
                    Assert.StartsWith("P1\t5\t", File.ReadAllLines(Path.Combine(result.DirectoryPath, @"CNData\CNQC_Plate_QCSummary.txt"))[1]);

                    // The sample table joins the CN report, its MAPD a number for the QC colours and the Summary.
                    using (var samples = result.GetSampleTableReader())
                        Assert.Equal(typeof(float), samples.Columns.Single(c => c.Name == "MAPD").Type);
                }
            }
        }

        [Fact]
        public void CNRegionPlotPoints_TakeBarcodeRatioAndState_AndShowTheReferenceNormalFlag()
        {
            using (var result = CreateBatch())
            {
                var rows = new[] { new RowVM("a.CEL", 0), new RowVM("b.CEL", 1), new RowVM("c.CEL", 2) };
                var barcode = new TextColumn("zensaro-plate-barcode", result, "P2", "P1", "P1").GetStringValueRetriever();
                var ratio = new NumberColumn("MedianLog2Ratio", result, 0.25f, -0.5f, 0.75f).GetFloatValueRetriever();
                // c.CEL has no call in the region, so it gets no point.
                var state = new TextColumn("CN_State", result, "2", "1", null).GetStringValueRetriever();

                var points = new CNCallsDataSource(rows, barcode, ratio, state).ToList();
                Assert.Equal(new[] { ("a.CEL", "P2", 0.25f, "2"), ("b.CEL", "P1", -0.5f, "1") },
                             points.Select(p => (p.SampleId, p.Barcode, p.Ratio, p.State)));
                Assert.Same(rows[1], points[1].Tag);

                // The plates are placed at 1, 2, ... in the order of their barcodes.
                var coordinates = new CNCallDataCoordinatesProvider(new Dictionary<string, int> { ["P1"] = 1, ["P2"] = 2 });
                Assert.Equal((2d, 0.25d), (coordinates.GetXValue(points[0]), coordinates.GetYValue(points[0])));

                var sync = new object();
                var states = new CNDataStateValueRetriever(points, sync);
                Assert.True(states.TryGetValue(rows[1], out var bState) && bState == "1");
                Assert.False(states.TryGetValue(rows[2], out _));

                var normals = new CNDataReferenceNormalValueRetriever(points, sync);
                points[0].ReferenceNormalOriginal = true;
                points[0].ReferenceNormal = false;
                Assert.True(normals.TryGetValue(rows[0], out var changed) && changed == "No");
                points[0].ReferenceNormal = points[0].ReferenceNormalOriginal;
                Assert.True(normals.TryGetValue(rows[0], out var reverted) && reverted == "Yes");
            }
        }

        /// <summary>
        /// The copy-number discovery batch that a workflow made (CNData\AxiomHMM.cnv.a5), with the
        /// viewer's readers registered, and the library service of its library, whose special SNPs
        /// put AX-X1 and AX-X2 on chrX (one copy in males). The annotation places the probesets
        /// where the CN data file does; the whole genome view takes it from the batch's annotation
        /// setting, as the viewer's annotation choice sets it.
        /// </summary>
        private (IAnalysisResult Result, ILibraryService Library) OpenDiscoveryBatch()
        {
            AGATHAViewerTests.ViewerTests.RegisterViewerTypes();
            var result = _discovery.Open();
            string annotation = _discovery.WriteAnnotation(result);
            result.SetSetting("Viewer.SNPSummaryTable.Annotation", annotation);
            var library = CreateFake<ILibraryService>(out var fake);
            fake.Values["GetPathByPackage"] = _discovery.Batch.Library;
            fake.Values["GetAnnotationFile"] = annotation;
            return (result, library);
        }

        [Fact]
        public void DiscoverySegments_OfSelectedSamples_AreTheStateChangesAgainstTheExpectedCopyNumber()
        {
            var (result, library) = OpenDiscoveryBatch();
            using (result)
            {
                var reader = Bootstrapper.Resolve<ICNDiscoverySegmentsTableReader>();
                var samples = new[] { Tuple.Create("s1.CEL", "female"), Tuple.Create("s2.CEL", "male"), Tuple.Create("del.CEL", "male"), Tuple.Create("gone.CEL", "male") };
                reader.Initialize(result, samples.Select(s => s.Item1).ToList(), samples, library);

                // A sample without segments in the file is not loaded.
                Assert.Equal(new[] { "s1.CEL", "s2.CEL", "del.CEL" }, reader.LoadedSampleNames);
                Assert.Equal("Sample Filename", reader.Columns[0].Name);
                // Two copies everywhere are the usual state of s1 (female); chrX at two copies is
                // a gain in the males only; del lost a copy of AX-1 to AX-3 (positions 1000-3000).
                Assert.Equal(new[] { "s2.CEL", "del.CEL", "del.CEL" }, Column(reader, "Sample Filename"));
                Assert.Equal(new[] { "X", "1", "X" }, Column(reader, "Chromosome"));
                Assert.Equal(new[] { "2", "1", "2" }, Column(reader, "State"));
                Assert.Equal(new[] { "1001", "2001", "1001" }, Column(reader, "Size"));
                Assert.Equal(new[] { "2", "3", "2" }, Column(reader, "Marker Count"));

                // Only the rows of the selected samples are kept.
                reader.Initialize(result, new List<string> { "del.CEL" }, samples, library);
                Assert.Equal(new[] { "del.CEL", "del.CEL" }, Column(reader, "Sample Filename"));

                // The whole genome view splits them into gains and losses.
                var gains = Bootstrapper.Resolve<IHistogramCNGainSegmentsTableReader>();
                gains.Initialize(result, samples.Select(s => s.Item1).ToList(), samples, library);
                Assert.Equal(new[] { "s2.CEL X Gain", "del.CEL X Gain" }, gains.Rows.Select(r => Row(gains, r, "Sample Filename", "Chromosome", "Segment Type")));
                var losses = Bootstrapper.Resolve<IHistogramCNLossSegmentsTableReader>();
                losses.Initialize(result, samples.Select(s => s.Item1).ToList(), samples, library);
                Assert.Equal(new[] { "del.CEL 1 Loss" }, losses.Rows.Select(r => Row(losses, r, "Sample Filename", "Chromosome", "Segment Type")));
            }
        }

        [Fact]
        public void LohSegments_AreReadForTheSelectedSamples()
        {
            var (result, _) = OpenDiscoveryBatch();
            using (result)
            {
                var reader = Bootstrapper.Resolve<ICNDiscoveryLohSegmentsTableReader>();
                reader.Initialize(result, new List<string> { "del.CEL", "gone.CEL" });

                // del is homozygous at AX-1 to AX-6, AX-8 to AX-10 and on chrX, heterozygous at AX-7.
                Assert.Equal(1, reader.LoadedSamplesCount);
                Assert.Equal(new[] { "del.CEL", "del.CEL", "del.CEL", "del.CEL" }, Column(reader, "Sample Filename"));
                Assert.Equal(new[] { "1", "0", "1", "1" }, Column(reader, "LOH"));
                Assert.Equal(new[] { "5001", "1", "2001", "1001" }, Column(reader, "Size"));

                reader.Initialize(result, null);
                Assert.Equal(0, reader.RowCount);

                // The whole genome view shows the LOH stretches only.
                var loh = Bootstrapper.Resolve<IHistogramLOHSegmentsTableReader>();
                loh.Initialize(result, new List<string> { "del.CEL" });
                Assert.Equal(new[] { "5001", "2001", "1001" }, Column(loh, "Size"));
            }
        }
    }
}
