/*
 * Checks what is derived from signature SNP genotype calls against temp files written for each
 * test. Identification compares each sample's calls with the reference genotypes, and matching
 * then sorts samples by how their name and their closest reference relate. Concordance counts, for
 * each control column of a reference file and each sample, the SNPs that both call and the SNPs on
 * which they agree. A workflow fake supplies the output folder and the two control thresholds.
 * Confidence values are expected to parse with a decimal point whatever the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AxiomAPTAnalysisBL;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.MatchSamples;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.TextFile;
using Unity;
using Xunit;

namespace AGATHA.Tests.AxiomAPTAnalysisBLTests
{
    /// <summary>
    /// What the workflows read from the signature SNP calls: which reference each sample is
    /// (identification and matching) and how well control samples agree with a reference file
    /// (concordance).
    /// </summary>
    public class SignatureSnpTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-010-sig-" + Guid.NewGuid().ToString("N"));

        public SignatureSnpTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void SamplesAreIdentifiedAndMatchedAgainstTheReferences()
        {
            // Genotypes per probeset are NA1 = 0,1,2,0 and NA2 = 2,0,2,1.
            var references = SignatureSNPsReference.Load(Write("Chip.signatureSNPs.refs.txt",
                "#%guid=1", "design\tprobeset_id\tNA1\tNA2",
                "d\tp1\t0\t2", "d\tp2\t1\t0", "d\tp3\t2\t2", "d\tp4\t0\t1"));
            // NA2.CEL carries NA1's genotype (a swap), X.CEL is NA2 under another name, Y.CEL is
            // nobody, and low.CEL has only low-confidence calls.
            var calls = SignatureSnpCalls.Load(Write("AxiomSS1.calls.txt",
                "probeset_id\tNA1.CEL\tNA2.CEL\tX.CEL\tY.CEL\tlow.CEL",
                "p1\t0\t0\t2\t2\t0", "p2\t1\t1\t0\t0\t1", "p3\t2\t2\t2\t0\t2", "p4\t0\t0\t1\t2\t0",
                "p9\t0\t0\t0\t0\t0"), references.ProbesetDesignMap);
            var confidences = AxiomSS1Confidences.Load(Write("AxiomSS1.confidences.txt",
                "probeset_id\tNA1.CEL\tNA2.CEL\tX.CEL\tY.CEL\tlow.CEL",
                "p1\t0.01\t0.01\t0.01\t0.01\t0.5", "p2\t0.01\t0.01\t0.01\t0.01\t0.5",
                "p3\t0.01\t0.01\t0.01\t0.01\t0.5", "p4\t0.01\t0.01\t0.01\t0.01\t0.01"));

            var identified = new SamplesIdentifier(calls, references, confidences, 0.15f).IdentifySampleByCalls();

            var scores = identified.CalculateScoresResult;
            Assert.Equal(new[] { "NA1.CEL", "NA2.CEL", "X.CEL", "Y.CEL" }, scores.Samples);
            // The two numbers fit summed absolute call differences to the closest and the second
            // reference. NA2.CEL is 0 from NA1 and 2+1+0+1 = 4 from NA2. Y.CEL is 0+0+2+1 = 3 from
            // NA2 and 2+1+2+2 = 7 from NA1.
            Assert.Equal(new[] { "NA1", "0", "4" }, scores.Calls["NA2.CEL"]);
            Assert.Equal(new[] { "NA2", "0", "4" }, scores.Calls["X.CEL"]);
            Assert.Equal(new[] { "NA2", "3", "7" }, scores.Calls["Y.CEL"]);

            var matched = new SamplesMatcher(scores, 1).MatchSamples();

            // One sample falls in each of pass, mislabel, hidden and skip, and none in
            // contamination.
            Assert.Equal((1, 1, 1, 1, 0), (matched.sigPass, matched.sigMislabel, matched.sigHidden, matched.sigSkip, matched.sigContam));
            // The keys are sample names without .CEL. NA2 maps to NA1, the swap; X maps to NA2. Y
            // has no entry.
            Assert.Equal((IDictionary<string, string>)new Dictionary<string, string> { ["NA1"] = "NA1", ["NA2"] = "NA1", ["X"] = "NA2" }, matched.NameLookup);
        }

        [Fact]
        public void ConfidencesAreReadWithTheirDecimalPointUnderACommaLocale()
        {
            var previous = CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so a culture-dependent parse would
            // not turn "0.01" into 0.01.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var confidences = AxiomSS1Confidences.Load(Write("AxiomSS1.confidences.txt", "probeset_id\ts1.CEL", "p1\t0.01"));

                Assert.Equal(new[] { 0.01f }, confidences.Data.Confidences["p1"]);
            }
            finally
            {
                // CurrentCulture belongs to the running thread, so it is restored even when an
                // assertion throws, leaving later tests on this thread unaffected.
                CultureInfo.CurrentCulture = previous;
            }
        }

        /// <summary>
        /// The thresholds go under the sample_qc category of the threshold configuration, and the
        /// sample list is empty.
        /// </summary>
        private IWorkflowInfo ConcordanceWorkflow(params (string name, string value)[] thresholds)
        {
            var wf = Fake<IWorkflowInfo>.Create(out var fake);
            fake.Values["OutputPath"] = _dir;
            var config = new ThresholdConfiguration();
            var step = new ThresholdStep { Name = "sample_qc" };
            step.Thresholds.AddRange(thresholds.Select(t => new Threshold { Name = t.name, DataType = "float", Value = t.value, Operand = "≥" }));
            config.Categories.Add(step);
            fake.Values["GetThresholdConfig"] = config;
            fake.Values["GetSampleInfos"] = new List<SampleInfo>();
            return wf;
        }

        [Fact]
        public void ConcordanceCountsCalledAndAgreeingSnpsPerControl()
        {
            Bootstrapper.Container.RegisterType<IProbesetIdTextTableReader, ProbesetIdTextTableReader>();
            // The reference writes calls as AA/AB/BB, one NoCall and one plain "2"; the first line
            // is a header comment.
            string reference = Write("controls.txt", "#%well-1=A01", "probeset_id\tNA1_call",
                "p1\tAA", "p2\tAB", "p3\tBB", "p4\tNoCall", "p5\t2");
            // On a Unix host the backslash is an ordinary character, so this is one file directly
            // in the output folder whose name contains a backslash.
            Write(@"QC\AxiomSS1.calls.txt", "probeset_id\ts1.CEL\ts2.CEL",
                "p1\t0\t0", "p2\t1\t2", "p3\t2\t-1", "p4\t0\t0", "p5\t2\t2", "p6\t0\t1");
            var wf = ConcordanceWorkflow(("ctrl_min_concordance", "95"), ("ctrl_min_snp_comparisons", "3"));

            var result = new ConcordanceHelper().CalculateConcordanceVsRef(wf, reference, new List<string> { "s1.CEL", "s2.CEL" },
                new Dictionary<string, PlateQCInfo>(), out bool thresholdsMissing);

            Assert.False(thresholdsMissing);
            // The reference no-call and the sample no-call are not compared.
            Assert.Equal(new[] { ("NA1_call", "s1.CEL", 4, 4, 1f), ("NA1_call", "s2.CEL", 3, 2, 2f / 3) },
                result.Select(c => (c.Base, c.Ref, c.NumCalledSnps, c.NumConcordantSnps, c.ConcordanceValue)));
        }

        [Fact]
        public void ConcordanceKeepsAnEmptyReferenceCallInItsSampleColumn()
        {
            Bootstrapper.Container.RegisterType<IProbesetIdTextTableReader, ProbesetIdTextTableReader>();
            // NA1 has no call for p1: its cell is empty.
            string reference = Write("controls.txt", "probeset_id\tNA1_call\tNA2_call",
                "p1\t\tBB", "p2\tAB\tAB", "p3\tBB\tAA");
            Write(@"QC\AxiomSS1.calls.txt", "probeset_id\ts1.CEL", "p1\t2", "p2\t1", "p3\t2");
            var wf = ConcordanceWorkflow(("ctrl_min_concordance", "95"), ("ctrl_min_snp_comparisons", "1"));

            var result = new ConcordanceHelper().CalculateConcordanceVsRef(wf, reference, new List<string> { "s1.CEL" },
                new Dictionary<string, PlateQCInfo>(), out bool thresholdsMissing);

            // NA1 compares only p2 and p3, both agreeing. NA2 compares all three, and p3 (AA
            // against 2) disagrees. If the empty cell shifted the columns, NA1 would receive BB
            // for p1.
            Assert.Equal(new[] { ("NA1_call", "s1.CEL", 2, 2), ("NA2_call", "s1.CEL", 3, 2) },
                result.Select(c => (c.Base, c.Ref, c.NumCalledSnps, c.NumConcordantSnps)));
        }

        [Fact]
        public void ConcordanceNeedsBothControlThresholds()
        {
            // Only ctrl_min_concordance is given; ctrl_min_snp_comparisons is absent.
            var wf = ConcordanceWorkflow(("ctrl_min_concordance", "95"));

            // The reference path does not exist and the sample list is empty; only the missing
            // threshold is checked.
            new ConcordanceHelper().CalculateConcordanceVsRef(wf, Path.Combine(_dir, "none.txt"), new List<string>(),
                new Dictionary<string, PlateQCInfo>(), out bool thresholdsMissing);

            Assert.True(thresholdsMissing);
            Assert.Equal("Expected Control comparisons threshold is missing.", wf.Message);
        }
    }
}
