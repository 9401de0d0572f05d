/*
 * Tests the statistics of box plot buckets and the round trip of graph tab settings through a
 * batch. Rows are grouped into plates as `SimpleCustomGroup`s. Each plate's rows go with a float
 * value retriever into `BoxPlotBucket`, which skips NaN values. The settings test creates a batch
 * from a faked `IWorkflowInfo`, stores three kinds of `GraphSettings` in it, disposes it, then
 * reopens it and deserializes. Each test works in its own temp folder, removed in `Dispose`.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Library;
using AGATHA_ResultViews.BoxPlot;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The QC plots' logic: the box plot buckets of a QC column and the graph tab settings kept in
    /// the batch. The plot view models group rows with colour-aware group managers and draw with
    /// WPF, which does not load here; the buckets are built from the groups as BoxPlotVM does.
    /// </summary>
    public class PlotTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-plot-" + Guid.NewGuid().ToString("N"));

        public PlotTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>A float column of fixed width, so no header text is measured.</summary>
        private class FloatColumn : FloatNormalColumnVM
        {
            /// <summary>
            /// The key serves as both names, and the two remaining arguments are null.
            /// </summary>
            public FloatColumn(string key, float[] values) : base(key, key, null, null, values) { }
            public override double DefaultWidth => 60;
        }

        private static SimpleCustomGroup Plate(string barcode, int index, IEnumerable<RowVM> rows)
        {
            var group = new SimpleCustomGroup(barcode, index);
            group.AddRows(rows);
            return group;
        }

        [Fact]
        public void BoxPlot_BucketPerPlate_TakesItsOwnNumbersOnly()
        {
            var rows = Enumerable.Range(0, 9).Select(i => new RowVM("s" + i + ".CEL", i)).ToArray();
            // NaN sits at positions 2, 6 and 7. Each row's index picks its value, so s2, s6 and s7
            // have none.
            var dqc = new FloatColumn("axiom_dishqc_DQC", new[] { 0.9f, 0.7f, float.NaN, 0.8f, 0.6f, 0.5f, float.NaN, float.NaN, 0.95f });
            var retriever = dqc.GetFloatValueRetriever();

            var plate1 = new BoxPlotBucket("P1", Plate("P1", 0, rows.Take(5)).Rows, retriever);
            var plate2 = new BoxPlotBucket("P2", Plate("P2", 1, rows.Skip(5)).Rows, retriever);
            // Rows 2 and 6 are both NaN, so this bucket has no numbers at all.
            var empty = new BoxPlotBucket("P3", Plate("P3", 2, new[] { rows[2], rows[6] }).Rows, retriever);

            // P1 holds 0.6, 0.7, 0.8, 0.9 (the NaN is left out).
            Assert.False(plate1.Invalid);
            Assert.Equal(0.6f, plate1.Min);
            Assert.Equal(0.9f, plate1.Max);
            // The percentiles interpolate linearly at rank p·(n−1) over the sorted 0.6, 0.7, 0.8,
            // 0.9. For 25% the rank is 0.75, giving 0.6 + 0.75·0.1 = 0.675. For 2% the rank is
            // 0.06, giving 0.606; for 98% it is 2.94, giving 0.894.
            Assert.Equal(0.675f, plate1.Percentile_25);
            Assert.Equal(0.75f, plate1.Percentile_50);
            Assert.Equal(0.825f, plate1.Percentile_75);
            Assert.Equal(0.606f, plate1.Percentile_2);
            Assert.Equal(0.894f, plate1.Percentile_98);

            // Plate 2 holds rows 5 to 8, whose only numbers are 0.5 and 0.95.
            Assert.Equal(0.5f, plate2.Min);
            Assert.Equal(0.95f, plate2.Max);
            // The median with two numbers is at rank 0.5: 0.5 + 0.5·0.45 = 0.725.
            Assert.Equal(0.725f, plate2.Percentile_50);

            // A bucket without numbers is `Invalid`, and its statistics stay at zero.
            Assert.True(empty.Invalid);
            Assert.Equal(0f, empty.Max);
        }

        [Fact]
        public void GraphSettings_SavedInTheBatch_AreReadBackWithTheirKind()
        {
            var batch = Path.Combine(_dir, "Batch1");
            var wf = Fake<IWorkflowInfo>.Create(out var fake);
            // These are the values `AnalysisResult.Create` reads; the batch folder is used as both
            // suitcase and output path.
            fake.Values = new ConcurrentDictionary<string, object>
            {
                ["SuitcaseFilePath"] = batch, ["OutputPath"] = batch, ["BatchName"] = "Batch1",
                ["ChipType"] = "Axiom_Test", ["ArrayTypeName"] = "Axiom_Test", ["ArrayTypePackageName"] = "Axiom_Test.r1",
                ["WorkflowMode"] = WorkflowMode.FromLegacy(WorkflowType.automated_qc),
                ["WorkflowGuid"] = Guid.NewGuid(), ["BatchId"] = Guid.NewGuid(), ["Profile"] = "Default",
            };

            // One settings object of each kind, so the read-back can check that each comes back as
            // its own type.
            var settings = new List<GraphSettings>
            {
                new GraphSettingsWithThresholdLine("BP: DQC", "zensaro-plate-barcode", "axiom_dishqc_DQC", GraphType.BoxPlot, true)
                    { ThresholdLineVisible = true, ThresholdLineRatio = 0.82 },
                new GraphSettingsWithPlates("PV: QC_CR", "qc_call_rate", null, GraphType.PlateView, false, true)
                    { PlateSettings = new Dictionary<string, PlateSettings> { ["550123"] = new PlateSettings { IsExpanded = true } } },
                new GraphSettings("Cluster", null, null, GraphType.ClusterGraph, true) { ColorSetting = "c", ShapeSetting = "zensaro-gender" }
            };

            // The result is disposed before it is reopened, so the reopened batch is read from
            // what was written.
            using (var result = AnalysisResult.Create(wf))
            {
                result.SaveInfo();
                result.SetSetting("Viewer.GraphTabSettings", GraphSettings.Serialize(settings));
            }

            List<GraphSettings> read;
            using (var reopened = AnalysisResult.Open(batch, null, true))
                read = GraphSettings.Deserialize(reopened.GetSetting("Viewer.GraphTabSettings"));

            Assert.Equal(new[] { "BP: DQC", "PV: QC_CR", "Cluster" }, read.Select(s => s.TabName));
            var box = Assert.IsType<GraphSettingsWithThresholdLine>(read[0]);
            Assert.True(box.ThresholdLineVisible);
            Assert.Equal(0.82, box.ThresholdLineRatio);
            // The base fields survive alongside the threshold-line fields.
            Assert.Equal(("zensaro-plate-barcode", "axiom_dishqc_DQC", GraphType.BoxPlot, true), (box.ColumnX, box.ColumnY, box.GraphType, box.IsDefault));
            var plate = Assert.IsType<GraphSettingsWithPlates>(read[1]);
            // The last constructor argument comes back as `UsePlateName`.
            Assert.True(plate.UsePlateName);
            Assert.True(plate.PlateSettings["550123"].IsExpanded);
            Assert.Equal(("c", "zensaro-gender"), (read[2].ColorSetting, read[2].ShapeSetting));

            // Nothing saved, or a setting that is not a saved list, gives no tabs.
            Assert.Empty(GraphSettings.Deserialize(null));
            // Three arbitrary bytes are not a serialized list, and they give an empty list rather
            // than an exception.
            Assert.Empty(GraphSettings.Deserialize(Utils.EncodeBytes(new byte[] { 1, 2, 3 })));
            // An empty list serializes to the empty string.
            Assert.Equal(string.Empty, GraphSettings.Serialize(new List<GraphSettings>()));
        }
    }
}
