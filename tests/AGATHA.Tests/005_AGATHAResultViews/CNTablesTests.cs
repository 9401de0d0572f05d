using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.CNPlot;
using AGATHA_ResultViews.CNPlot.MegaRegion;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using AGATHA_ResultViews.Table.CNSegments;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.Interfaces;
using DataAccess.Services;
using HDF5DotNet;
using Xunit;
using static AGATHA.Tests.Hdf5TestTables;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The CN tables of the result viewer (CN summary, region QC, region calls per sample, CN
    /// discovery and LOH segments) and the data of the CN region and mega region plots, over a
    /// batch whose CN files the tests write.
    /// </summary>
    public class CNTablesTests : CNTestBase
    {
        private static readonly string[] RegionCalls =
        {
            "cel_files\tCN_Region\tCN_State\tMedianLog2Ratio",
            "a.CEL\tR1\t2\t0.1", "b.CEL\tR1\t3\t0.6", "b.CEL\tR2\t1\t-0.4", "a.CEL\tR2\t2\t0.0"
        };

        private static string[] Column(ITableReaderEx reader, string name)
        {
            var column = reader.Columns.Single(c => c.Name == name);
            return reader.Rows.Select(r => Convert.ToString(r.ColumnValues[column.ColumnIndex], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void SummaryQCAndRegionCallTables_ReadTheBatchCNFiles_CallsOfSelectedSamplesOnly()
        {
            using (var result = CreateBatch())
            {
                WritePart(result, @"CNData\AxiomCN.cnregions.summary.txt", "CN_Region\tPlate inlier status\tNumber of CN 2", "R1\tPass\t5", "R2\tFail\t3");
                WritePart(result, @"CNData\CNVmixUtil.cnregions.qc.txt", "CN_Region\tRegion QC", "R2\t0.5", "R1\t0.9");
                WritePart(result, @"CNData\AxiomCN.cnregioncalls.txt", RegionCalls);

                Assert.Equal(new[] { "R1", "R2" }, result.GetCNSummaryTableReader().Rows.Select(r => r.ID));
                Assert.Equal(new[] { "R2", "R1" }, result.GetCNRegionQCTableReader().Rows.Select(r => r.ID));

                var segments = new CNSegmentsTableReader();
                segments.Initialize(result, new List<string> { "b.CEL" });
                // The sample filename goes first, and the kept rows are numbered from 1.
                Assert.Equal(("cel_files", 0), (segments.Columns[0].Name, segments.Columns[0].ColumnIndex));
                Assert.Equal(new[] { "1", "2" }, segments.Rows.Select(r => r.ID));
                Assert.Equal(new[] { "b.CEL", "b.CEL" }, Column(segments, "cel_files"));
                Assert.Equal(new[] { "R1", "R2" }, Column(segments, "CN_Region"));
                Assert.Equal(new[] { "3", "1" }, Column(segments, "CN_State"));
            }
        }

        [Fact]
        public void MegaRegionRows_KeepTheChosenRegions_WithEachSamplesCombinedStateAndBarcode()
        {
            using (var result = CreateBatch())
            {
                WritePart(result, @"CNData\AxiomCN.cnregioncalls.txt", RegionCalls);
                var sampleTable = CreateFake<ITableVM>(out var fake);
                fake.Values["FullCollection"] = new[] { new RowVM("a.CEL", 0), new RowVM("b.CEL", 1) };
                fake.Values["AllColumns"] = new ObservableCollection<ColumnVM> { new TextColumn("zensaro-plate-barcode", result, "P1", "P2") };

                var reader = new MegaRegionCNPlotTableReader();
                reader.Initialize(result, sampleTable, new[] { "r1", "R2" });
                Assert.Equal(4, reader.RowCount);
                // a.CEL is 2 in both regions; b.CEL is 3 in one and 1 in the other.
                Assert.Equal(new[] { "2", "N/A", "N/A", "2" }, Column(reader, "Sample_CN_State"));
                Assert.Equal(new[] { "P1", "P2", "P2", "P1" }, Column(reader, "zensaro-plate-barcode"));

                reader.Initialize(result, sampleTable, new[] { "R2" });
                Assert.Equal(new[] { "b.CEL", "a.CEL" }, Column(reader, "cel_files"));
                Assert.Equal(new[] { "1", "2" }, Column(reader, "Sample_CN_State"));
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

        private static readonly (string, string)[] CnSegmentFields =
        {
            ("chr", "s8"), ("start_position", "i"), ("stop_position", "i"), ("state", "i"), ("region", "s16"), ("marker_count", "i"), ("log2ratio_median", "f")
        };

        private static readonly (string, string)[] LohSegmentFields =
        {
            ("chr", "s8"), ("start_position", "i"), ("stop_position", "i"), ("loh", "i"), ("marker_count", "i")
        };

        /// <summary>CNData\AxiomHMM.cnv.a5 with the CN and LOH segments of a male and a female
        /// sample, and the library's special SNPs (X is single copy in males).</summary>
        private ILibraryService WriteDiscoveryData(IAnalysisResult result)
        {
            var cnData = Directory.CreateDirectory(Path.Combine(result.FilePath, "CNData")).FullName;
            var file = H5F.create(Path.Combine(cnData, "AxiomHMM.cnv.a5"), H5F.CreateMode.ACC_TRUNC);
            var cn = H5G.create(file, "cn_segment");
            WriteTable(cn, "m.CEL", CnSegmentFields,
                new object[] { "1", 100, 199, 2, "1p", 10, 0f }, new object[] { "1", 200, 299, 3, "1p", 12, 0.5f }, new object[] { "X", 500, 899, 1, "Xq", 40, -0.9f });
            WriteTable(cn, "f.CEL", CnSegmentFields,
                new object[] { "X", 500, 899, 1, "Xq", 40, -0.8f }, new object[] { "2", 10, 59, 0, "2q", 5, -3f });
            H5G.close(cn);
            var loh = H5G.create(file, "loh_segment");
            WriteTable(loh, "m.CEL", LohSegmentFields, new object[] { "3", 1000, 1999, 1, 30 }, new object[] { "3", 3000, 3099, 0, 8 });
            WriteTable(loh, "f.CEL", LohSegmentFields, new object[] { "4", 70, 80, 1, 3 });
            H5G.close(loh);
            H5F.close(file);

            var library = Directory.CreateDirectory(Path.Combine(Dir, "library")).FullName;
            File.WriteAllLines(Path.Combine(library, "Axiom_Test.specialSNPs"), new[] { "probeset_id\tchr\tcopy_male\tcopy_female", "AX-X1\tX\t1\t2" });
            var annotation = Path.Combine(library, "Axiom_Test.annot.txt");
            File.WriteAllLines(annotation, new[] { "Probe Set ID\tChromosome\tPhysical Position", "AX-X1\tX\t500", "AX-7\t7\t1" });
            var libraryService = CreateFake<ILibraryService>(out var fake);
            fake.Values["GetPathByPackage"] = library;
            fake.Values["GetAnnotationFile"] = annotation;
            return libraryService;
        }

        [Fact]
        public void DiscoverySegments_OfSelectedSamples_AreTheStateChangesAgainstTheExpectedCopyNumber()
        {
            using (var result = CreateBatch())
            {
                var library = WriteDiscoveryData(result);
                var reader = new CNDiscoverySegmentsTableReader();
                var samples = new[] { Tuple.Create("m.CEL", "male"), Tuple.Create("f.CEL", "female"), Tuple.Create("gone.CEL", "male") };
                reader.Initialize(result, new List<string> { "m.CEL", "f.CEL", "gone.CEL" }, samples, library);

                // A sample without segments in the file is not loaded.
                Assert.Equal(new[] { "m.CEL", "f.CEL" }, reader.LoadedSampleNames);
                Assert.Equal("Sample Filename", reader.Columns[0].Name);
                // 1:100 is the usual two copies; X:500 at one copy is expected in the male only.
                Assert.Equal(new[] { "m.CEL", "f.CEL", "f.CEL" }, Column(reader, "Sample Filename"));
                Assert.Equal(new[] { "1", "X", "2" }, Column(reader, "Chromosome"));
                Assert.Equal(new[] { "3", "1", "0" }, Column(reader, "State"));
                Assert.Equal(new[] { "100", "400", "50" }, Column(reader, "Size"));

                // Only the rows of the selected samples are kept.
                reader.Initialize(result, new List<string> { "f.CEL" }, samples, library);
                Assert.Equal(new[] { "f.CEL", "f.CEL" }, Column(reader, "Sample Filename"));
            }
        }

        [Fact]
        public void LohSegments_AreReadForTheSelectedSamples()
        {
            using (var result = CreateBatch())
            {
                WriteDiscoveryData(result);
                var reader = new CNDiscoveryLohSegmentsTableReader();
                reader.Initialize(result, new List<string> { "m.CEL", "gone.CEL" });

                Assert.Equal(1, reader.LoadedSamplesCount);
                Assert.Equal(new[] { "m.CEL", "m.CEL" }, Column(reader, "Sample Filename"));
                Assert.Equal(new[] { "1", "0" }, Column(reader, "LOH"));
                Assert.Equal(new[] { "1000", "100" }, Column(reader, "Size"));

                reader.Initialize(result, null);
                Assert.Equal(0, reader.RowCount);
            }
        }
    }
}
