using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AGATHA_ResultViews.PcaGraph.Data;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The PCA tab's data: the samples-by-breakpoints copy-number matrix built from the samples'
    /// segments, and the analysis refusing an empty matrix. (The analysis itself reports through
    /// the dialog service, whose interface names WPF types, so its main path is followed in the
    /// code only.)
    /// </summary>
    public class PcaTests
    {
        private class Segments : ISamplesDataReader
        {
            public Dictionary<string, ISample> Data = new Dictionary<string, ISample>();
            public IReadOnlyDictionary<string, ISample> Samples => Data;
            public IReadOnlyDictionary<int, IMarker> Markers => null;
            public void Initialize() { }
            public void ReadSegmentsData(List<KeyValuePair<string, string>> samples, IProgressReporter progressReporter, CancellationToken cancellationToken) { }
            public double[] ReadSampleLog2Ratio(string sample, IReadOnlyList<int> indicies) => null;

            public void Add(string sample, params (string chr, int start, int end, int state, int expected)[] segments)
            {
                Data[sample] = new Sample
                {
                    SampleName = sample,
                    Segments = segments.Select(s => (ISegment)new Segment { Chr = s.chr, Start = s.start, End = s.end, State = s.state, Expected = s.expected }).ToList()
                };
            }
        }

        private class Matrix : ExtractSegmentCopyNumberData
        {
            public Matrix() : base(null, null, null, CancellationToken.None) { }
            public Task<double[][]> Build(IReadOnlyList<string> samples, ISamplesDataReader reader) => GetCNStateForBreakpointsInFiles(samples, reader);
        }

        [Fact]
        public void CopyNumberMatrix_HasTheStateDeviationOfEachSampleAtEveryBreakpoint()
        {
            var reader = new Segments();
            reader.Add("gain.CEL", ("1", 100, 200, 3, 2));
            reader.Add("loss.CEL", ("1", 150, 300, 1, 2), ("X", 10, 20, 0, 1));
            reader.Add("normal.CEL");

            var extract = new Matrix();
            var matrix = extract.Build(new[] { "gain.CEL", "loss.CEL", "normal.CEL" }, reader).Result;

            // Both edges of each segment (the last covered position) are breakpoints, per chromosome.
            Assert.Equal(new[] { "1:100", "1:150", "1:199", "1:299", "X:10", "X:19" }, extract.BreakpointIDs);
            Assert.Equal(new double[] { 1, 1, 1, 0, 0, 0 }, matrix[0]);
            Assert.Equal(new double[] { 0, -1, -1, -1, -1, -1 }, matrix[1]);
            Assert.Equal(new double[6], matrix[2]);
        }

        [Fact]
        public void Pca_OfNoSegments_IsRefused()
        {
            var pca = new PrincipleComponentAnalysis();
            var error = Assert.Throws<ArgumentException>(() => pca.ComputePCA(new[] { new double[0] }, null, CancellationToken.None));
            Assert.Contains("1 X 0", error.Message);
        }
    }
}
