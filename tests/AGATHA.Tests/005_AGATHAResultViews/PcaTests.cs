using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AGATHA_ResultViews.PcaGraph.Data;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The PCA tab's data: the samples-by-breakpoints copy-number matrix that the Sample tab's PCA
    /// builds from the segments of a copy-number discovery batch (CNData\AxiomHMM.cnv.a5, read with
    /// Hdf5SegmentCopyNumberReader), and the analysis refusing an empty matrix. (The analysis itself
    /// reports through the dialog service, whose interface names WPF types, so its main path is
    /// followed in the code only.)
    /// </summary>
    public class PcaTests : IClassFixture<CopyNumberDiscoveryBatch>
    {
        private readonly CopyNumberDiscoveryBatch _discovery;

        public PcaTests(CopyNumberDiscoveryBatch discovery)
        {
            _discovery = discovery;
        }

        [Fact]
        public void CopyNumberMatrix_HasTheStateDeviationOfEachSampleAtEveryBreakpoint()
        {
            using (var result = _discovery.Open())
            {
                // As the Sample tab runs it: the library's special SNPs, placed by the annotation,
                // and each sample with its computed sex.
                var extract = new ExtractSegmentCopyNumberData(null, Path.Combine(_discovery.Batch.Library, "Chip.specialSNPs"),
                    _discovery.WriteAnnotation(result), CancellationToken.None);
                var samples = new[] { ("del.CEL", "male"), ("s1.CEL", "female"), ("s2.CEL", "male"), ("gone.CEL", "male") }
                    .Select(s => new KeyValuePair<string, string>(s.Item1, s.Item2)).ToList();
                var matrix = extract.ExtractData(Path.Combine(result.FilePath, @"CNData\AxiomHMM.cnv.a5"), samples).Result;

                // A sample without segments in the file is left out; the rows keep the order asked for.
                Assert.Equal(new[] { "s1.CEL", "s2.CEL", "del.CEL" }, extract.LoadedSamples);
                Assert.Equal(3, matrix.Length);
                // Both edges of each segment (the last covered position) are breakpoints, per
                // chromosome. del lost a copy of AX-1 to AX-3; chrX at two copies is a gain in the
                // males only.
                Assert.Equal(new[] { "1:1000", "1:2999", "X:1000", "X:1999" }, extract.BreakpointIDs);
                Assert.Equal(new double[] { -1, -1, 1, 1 }, matrix[0]);
                Assert.Equal(new double[4], matrix[1]);
                Assert.Equal(new double[] { 0, 0, 1, 1 }, matrix[2]);
            }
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
