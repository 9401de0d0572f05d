using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.Concordance;
using DataAccess;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// Concordance of the batch's samples, read from its SNP data, with each other and with a
    /// reference file of calls.
    /// </summary>
    [Collection(GenotypedBatchCollection.Name)]
    public class ConcordanceTests
    {
        private readonly GenotypedBatch _fixture;

        public ConcordanceTests(GenotypedBatch fixture)
        {
            _fixture = fixture;
        }

        /// <summary>The calls file of the batch: sample names, then per probeset its calls.</summary>
        private (string[] Samples, List<string[]> Rows) Calls()
        {
            string[] lines = File.ReadAllLines(_fixture.Batch.OutputFile("AxiomGT1.calls.txt")).Where(l => !l.StartsWith("#")).ToArray();
            return (lines[0].Split('\t').Skip(1).ToArray(), lines.Skip(1).Select(l => l.Split('\t')).ToList());
        }

        private static (int Called, int Concordant) Expected(List<string[]> rows, int a, int b) =>
            (rows.Count(r => r[a + 1] != "-1" && r[b + 1] != "-1"), rows.Count(r => r[a + 1] != "-1" && r[a + 1] == r[b + 1]));

        [Fact]
        public void SelectedSamplesAreComparedPairwiseOverAllSnps()
        {
            var (samples, rows) = Calls();
            ConcordanceSet set;
            using (var result = _fixture.Open())
            {
                set = ConcordanceCalculator.Calculate(result, SNPComparisonMode.AllSNPs, false, null, samples.Take(3).ToList(), null);
            }

            // Three samples give three pairs, each counted as the calls file has them.
            Assert.Equal(new[] { (0, 1), (0, 2), (1, 2) }.Select(p => (samples[p.Item1], samples[p.Item2])), set.Select(i => (i.BaseSample, i.RefSample)));
            foreach (var info in set)
            {
                var expected = Expected(rows, System.Array.IndexOf(samples, info.BaseSample), System.Array.IndexOf(samples, info.RefSample));
                Assert.Equal(expected, (info.CalledSnps, info.ConcordantSnps));
                Assert.Equal(100f * expected.Concordant / expected.Called, info.ConcordancePercent, 3);
            }

            // The matrix view: the pair's percentage both ways, 100 on the diagonal.
            var matrix = new ConcordanceMatrixReader();
            matrix.Initialize(set, samples.Take(3).ToList());
            Assert.Equal(100f, (float)matrix.Rows[1].ColumnValues[1]);
            Assert.Equal(set[0].ConcordancePercent, (float)matrix.Rows[1].ColumnValues[0]);
            Assert.Equal(set[0].ConcordancePercent, (float)matrix.Rows[0].ColumnValues[1]);
        }

        [Fact]
        public void SamplesAreComparedWithAReferenceFileOverTheProbesetsOfTheTable()
        {
            var (samples, rows) = Calls();
            // The reference: one sample that has the first batch sample's calls as genotype names,
            // with the first probeset turned into a no-call and a probeset the batch does not have.
            string reference = Path.Combine(_fixture.NewFolder("concordance"), "reference.txt");
            var lines = new List<string> { "#a comment", "probeset_id\tREF1" };
            lines.AddRange(rows.Select((r, i) => r[0] + "\t" + (i == 0 ? "NoCall" : AptCallConverter.Convert(int.Parse(r[1])))));
            lines.Add("AX-unknown\tAA");
            File.WriteAllLines(reference, lines);
            var table = rows.Take(6).Select(r => r[0]).ToList();

            ConcordanceSet set;
            using (var result = _fixture.Open())
            {
                set = ConcordanceCalculator.Calculate(result, SNPComparisonMode.SNPsFromCurrentTable, true, reference, samples.Take(2).ToList(), table);
            }

            Assert.Equal(new[] { (samples[0], "REF1"), (samples[1], "REF1") }, set.Select(i => (i.BaseSample, i.RefSample)));
            // The first sample matches the reference on every probeset both call.
            int calledByFirst = rows.Skip(1).Take(5).Count(r => r[1] != "-1");
            Assert.Equal((calledByFirst, calledByFirst), (set[0].CalledSnps, set[0].ConcordantSnps));
            var second = Expected(rows.Skip(1).Take(5).ToList(), 0, 1);
            Assert.Equal(second, (set[1].CalledSnps, set[1].ConcordantSnps));
        }

        [Fact]
        public void AReferenceFileWithoutAProbesetColumnIsRejected()
        {
            string reference = Path.Combine(_fixture.NewFolder("concordance-bad"), "reference.txt");
            File.WriteAllLines(reference, new[] { "marker\tREF1", "AX-1\tAA" });
            using (var result = _fixture.Open())
            {
                Assert.Throws<InvalidDataException>(() =>
                    ConcordanceCalculator.Calculate(result, SNPComparisonMode.AllSNPs, true, reference, Calls().Samples.Take(1).ToList(), null));
            }
        }
    }
}
