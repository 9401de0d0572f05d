/*
 * Checks the three sample QC decisions against tables written into a temp batch folder. Dish QC
 * and call-rate QC each read a QC program's table. Plate QC works only on earlier results and
 * drops the samples of a failing plate. The analysis result fake routes each named stream to a
 * file in that folder, and the shared Unity container gets the table readers. Thresholds use the
 * "≥" operand, so a value equal to the threshold passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AxiomAPTAnalysisBL;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;
using Unity;
using Xunit;

namespace AGATHA.Tests.AxiomAPTAnalysisBLTests
{
    /// <summary>
    /// The sample QC decisions on the tables the QC programs write: dish QC, call-rate QC and
    /// plate QC.
    /// </summary>
    public class SampleQcTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so the tables written by one test are never read by
        /// another.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-010-qc-" + Guid.NewGuid().ToString("N"));
        private readonly IWorkflowInfo _workflow;
        private readonly IAnalysisResult _analysisResult;

        public SampleQcTests()
        {
            Directory.CreateDirectory(_dir);
            // Unity keeps the last mapping per interface, so registering again for each test
            // instance is harmless.
            Bootstrapper.Container.RegisterType<IQCResultTextTableReader, QCResultTextTableReader>();
            Bootstrapper.Container.RegisterType<ICNReportTextTableReader, CNReportTextTableReader>();
            Bootstrapper.Container.RegisterType<IIDFilterTableReader, IDFilterTableReader>();

            _workflow = Fake<IWorkflowInfo>.Create(out var wf);
            wf.Values["OutputPath"] = _dir;
            // Four samples a to d on plate P1. The QC steps use the full CEL paths, while the
            // result dictionaries are keyed by file name alone.
            wf.Values["GetSampleInfos"] = new[] { "a", "b", "c", "d" }
                .Select(s => new SampleInfo(Path.Combine(_dir, s + ".CEL"), "P1", "A0" + s, s, s)).ToList();
            _analysisResult = Fake<IAnalysisResult>.Create(out var result);
            // The suitcase parts are files of the batch folder.
            result.Values["GetStreamByName"] = (Func<string, FileMode, FileAccess, Stream>)((name, mode, access) =>
                File.Open(Path.Combine(_dir, name.Replace('\\', '_')), mode, access));
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Each threshold is a float compared with "≥", so a value equal to the threshold passes.
        /// </summary>
        private static List<Threshold> Thresholds(params (string name, string value)[] thresholds)
        {
            return thresholds.Select(t => new Threshold { Name = t.name, DataType = "float", Value = t.value, Operand = "≥" }).ToList();
        }

        private List<string> Cels(params string[] names) => names.Select(n => Path.Combine(_dir, n + ".CEL")).ToList();

        [Fact]
        public void DishQcFailsSamplesBelowTheThreshold()
        {
            // The first line is a header comment, the second the column titles; the column named
            // by the threshold holds the DQC values.
            File.WriteAllLines(Path.Combine(_dir, "QC_Geno-qcResults.txt"), new[]
            {
                "#%guid=1", "cel_files\taxiom_dishqc_DQC", "a.CEL\t0.81", "b.CEL\t0.82", "c.CEL\t0.95", "d.CEL\t0.10"
            });
            var results = new QCResultsInfo();
            // d is no longer in the current list, so its row is not judged.
            var step = new ApplyDishQCSubStep(Cels("a", "b", "c"), _workflow, _analysisResult, Thresholds(("axiom_dishqc_DQC", "0.82")), results, 1, null);

            step.Execute(null);

            Assert.Equal(new[] { "a.CEL" }, results.FailedDishQCFiles.Keys);
            Assert.Equal(new[] { "b.CEL", "c.CEL" }, results.PassedDishQCFiles.Keys);
            // Progress starts at 0 on the fake and ends at 1.
            Assert.Equal(1, _workflow.Progress);
        }

        [Fact]
        public void CallRateQcFailsSamplesBelowTheThresholdAndNotesSamplesWithoutResult()
        {
            File.WriteAllLines(Path.Combine(_dir, "QC_GenotypingQC.report.txt"), new[]
            {
                "#%guid=1", "cel_files\tcomputed_gender\tcall_rate", "a.CEL\tfemale\t96.9", "b.CEL\tmale\t97", "c.CEL\tfemale\t99.5"
            });
            var results = new QCResultsInfo();
            var cels = Cels("a", "b", "c", "d");
            var step = new SampleQCGenotypingSubStep(cels, _workflow, _analysisResult, Thresholds(("qc_call_rate", "97")), results, 1, null);
            // ApplyCallRateQC is private, so it is found by reflection. Renaming it breaks this
            // lookup at run time, not at compile time.
            var applyCallRateQc = typeof(SampleQCGenotypingSubStep).GetMethod("ApplyCallRateQC", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.True((bool)applyCallRateQc.Invoke(step, new object[] { cels }));

            // Against 97, a (96.9) fails and b (97, equal) passes. d has no row in the report, so
            // it is listed as missing under its full path.
            Assert.Equal(new[] { "a.CEL" }, results.FailedQCCallRateFiles.Keys);
            Assert.Equal(new[] { "b.CEL", "c.CEL" }, results.PassedQCCallRateFiles.Keys);
            Assert.Equal(Cels("d"), results.MissingQCInfoCelsList);
        }

        [Fact]
        public void PlateBelowTheAverageCallRateFailsWithItsSamples()
        {
            var results = new QCResultsInfo();
            // All four samples passed dish QC and call-rate QC, so plate QC alone decides which
            // ones leave.
            foreach (var (cel, callRate) in new[] { ("a.CEL", 97f), ("b.CEL", 97f), ("c.CEL", 95f), ("d.CEL", 96f) })
            {
                results.PassedDishQCFiles[cel] = 0.9f;
                results.PassedQCCallRateFiles[cel] = callRate;
            }
            var plates = new Dictionary<string, PlateQCInfo> { ["P1"] = new PlateQCInfo(), ["P2"] = new PlateQCInfo() };
            plates["P1"].InitplateQCInfo(new List<string> { "a.CEL", "b.CEL" });
            plates["P2"].InitplateQCInfo(new List<string> { "c.CEL", "d.CEL" });
            var celToBarcode = new Dictionary<string, string> { ["a.CEL"] = "P1", ["b.CEL"] = "P1", ["c.CEL"] = "P2", ["d.CEL"] = "P2" };
            var cels = Cels("a", "b", "c", "d");
            // The thresholds are an average call rate of 97 and a share of passing samples of 95.
            var step = new PlateQCSubStep(cels, _workflow, Thresholds(("plate_qc_averagecallrate", "97"), ("plate_qc_percentsamplespassed", "95")),
                plates, celToBarcode, results, 1, null);

            // ApplyPlateQC edits the list it is given in place, removing the samples of failed
            // plates.
            step.ApplyPlateQC(cels);

            // P1 averages exactly 97 and passes; P2 averages 95.5 and its samples leave the run.
            Assert.Equal("Pass", plates["P1"].GetplatePassedInfo());
            Assert.Equal("Fail", plates["P2"].GetplatePassedInfo());
            Assert.Equal(95.5f, plates["P2"].avgCallRate);
            Assert.Equal(Cels("a", "b"), cels);
            Assert.Equal(new[] { "c.CEL", "d.CEL" }, results.FailedAvgQCCallRateFiles.Keys);
            // Failing a plate sets no workflow warning.
            Assert.Null(_workflow.WorkflowWarning);
        }
    }
}
