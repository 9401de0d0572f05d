/*
 * Cluster models are loaded from posterior and multi-allelic prior files that each test writes
 * into its own temp folder, made by the constructor and deleted with its contents by Dispose. A
 * builder from ClusterModelsBuilderFactory reads a file, and a contrast or log2 loader turns its
 * rows for one probeset into models for an allele pair. The assertions check genotype order, copy
 * numbers, moments and the ellipse axes derived from them. Two more tests check that SNPSummaryPdf
 * lays PNG bytes out as PDF pages, and that genotype shapes hold when the group list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AGATHA_Library.DataAccess.PdfFile;
using AGATHA_ResultViews.ClusterGraph;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The cluster models the cluster graph draws for a probeset, read from the model files the
    /// test writes, as ClusterModelsVM loads them for the contrast and the log2 graphs; and the
    /// PDF of cluster plots. The plots are drawn with WPF, which does not load here: the PDF is
    /// written from PNG images as ClusterGraphPDFReportGenerator hands them to SNPSummaryPdf.
    /// </summary>
    public class ClusterModelTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps concurrently running test instances from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-cluster-" + Guid.NewGuid().ToString("N"));

        public ClusterModelTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Returns the full path, because the readers and builders take paths rather than text.
        /// </summary>
        private string Write(string name, params string[] lines)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void Posteriors_GiveTheProbesetClusters_AndHaploidOnesForSpecialSnps()
        {
            // Each cell has seven numbers; in the AB cell of AX-1, 0.1 is meanX, 0.01 varX, 11
            // meanY, 0.04 varY and 0.01 covXY, as the assertion below reads them. The AX-1:1 row
            // holds the copy-1 clusters that AX-1's special SNP entry (male copy 1) adds as B and
            // A.
            var posteriors = Write("AxiomGT1.snp-posteriors.txt",
                "#%SnpPosteriorFormatVer=1",
                "id\tBB\tAB\tAA\tCV",
                "AX-1\t-1.5,0.04,20,20,10.5,0.09,0\t0.1,0.01,30,30,11,0.04,0.01\t1.5,0.04,10,10,10.8,0.09,0\t0,0,0,0,0,0,0",
                "AX-1:1\t-1.6,0.05,5,5,10.2,0.1,0\t0,0,0,0,0,0,0\t1.6,0.05,5,5,10.3,0.1,0\t0,0,0,0,0,0,0",
                "AX-2\t-1,0.04,2,2,9,0.09,0\t0,0.04,2,2,9,0.09,0\t1,0.04,2,2,9,0.09,0\t0,0,0,0,0,0,0");
            var specials = new SpecialSNPReader(Write("Axiom_Test.specialSNPs", "#%chip_type=Axiom_Test", "probeset_id\tchr\tcopy_male\tcopy_female", "AX-1\tX\t1\t2"));
            var factory = new ClusterModelsBuilderFactory();

            using (var builder = factory.CreatePosteriorFromFile(posteriors))
            {
                // The allele factory gives the pair A and B, which selects the BB, AB and AA
                // columns of the posteriors.
                var loader = new ContrastSizeClusterModelsLoader(builder, null, specials, () => new Alleles("A", "B", 2));
                var models = loader.Load("AX-1");

                Assert.Equal(new[] { "BB", "AB", "AA", "B", "A" }, models.Select(m => m.GetGenotype()));
                Assert.Equal(new[] { 2, 2, 2, 1, 1 }, models.Select(m => m.CopyNumber));
                Assert.All(models, m => Assert.Equal(ClusterModelType.Posterior, m.Type));
                var ab = models[1];
                Assert.Equal((0.1f, 11f, 0.01f, 0.04f, 0.01f), (ab.MeanX, ab.MeanY, ab.VarX, ab.VarY, ab.CovXY));
                // The ellipse's axes keep the covariance's determinant: SDx * SDy = sqrt(vx vy - cov^2).
                Assert.Equal(Math.Sqrt(0.01 * 0.04 - 0.01 * 0.01), ab.SDx * ab.SDy, 5);
                var bb = models[0];
                // BB has varX 0.04, varY 0.09 and no covariance, so its axes are sqrt(0.09) = 0.3
                // and sqrt(0.04) = 0.2. The longer axis is expected as SDx even though varX is the
                // smaller variance.
                Assert.Equal(0.3, bb.SDx, 5);
                Assert.Equal(0.2, bb.SDy, 5);
                Assert.Equal(ClusterType.Haploid, models[3].ModelType);

                // AX-2 has no special SNP entry, so only its three diploid clusters load; an
                // unknown probeset gives an empty list, not an error.
                Assert.Equal(3, loader.Load("AX-2").Count);
                Assert.Empty(loader.Load("AX-404"));
                // A pair other than A and B is not in a bi-allelic model file.
                Assert.Empty(new ContrastSizeClusterModelsLoader(builder, null, specials, () => new Alleles("A", "C", 3)).Load("AX-1"));
            }
        }

        [Fact]
        public void MultiAllelicPriors_GiveTheClustersOfTheDrawnAllelePair_OrTheGenericOnes()
        {
            // The tab-separated column header that the prior builder reads.
            const string header = "probeset_id\tcopynumber\tnAlleles\tcluster\tmean\tnObsMean\tcovariance\tnObsVar";
            // Means of A, B, C; covariance packed as AA, AB, AC, BB, BC, CC.
            var priors = Write("Axiom_Test.multi_prior.txt",
                "#%guid=5c1bb8c0-2a60-4c59-8f5a-7d3d3c5c7a01",
                header,
                "AX-9\t2\t3\tAA\t11,7,7\t10\t0.2,0.01,0.02,0.3,0.03,0.4\t10",
                "AX-9\t2\t3\tAC\t10,7,10\t10\t0.2,0.01,0.05,0.3,0.03,0.4\t10",
                "AX-9\t2\t3\tBB\t7,11,7\t10\t0.2,0.01,0.02,0.3,0.03,0.4\t10",
                "AX-9\t1\t3\tC\t7,7,11\t10\t0.2,0.01,0.02,0.3,0.03,0.4\t10",
                "GENERIC\t2\t3\tCC\t7,7,11\t10\t0.2,0.01,0.02,0.3,0.03,0.4\t10");
            var factory = new ClusterModelsBuilderFactory();

            using (var builder = factory.CreatePriorFromFile(priors, "Default"))
            {
                Assert.Equal("Default", builder.Name);
                // Here the prior builder is passed as the second argument, and the drawn allele
                // pair is A and C.
                var loader = new Log2SignalClusterModelsLoader(null, builder, null, () => new Alleles("A", "C", 3));

                // Of AX-9's rows, only AA and AC are expected: BB involves allele B, and C is a
                // copy-1 cluster.
                var models = loader.Load("AX-9");
                Assert.Equal(new[] { "AA", "AC" }, models.Select(m => m.GetGenotype()));
                var ac = models[1];
                // From the AC row, X and Y take the A and C means (10, 10), and the packed
                // covariance gives VarX = AA 0.2, VarY = CC 0.4 and CovXY = AC 0.05.
                Assert.Equal((10f, 10f, 0.2f, 0.4f, 0.05f), (ac.MeanX, ac.MeanY, ac.VarX, ac.VarY, ac.CovXY));
                Assert.Equal(ClusterGenoType.Other, ac.GenoType);
                Assert.Equal(ClusterModelType.Prior, ac.Type);

                // AX-10 has no rows of its own, so its models come from the GENERIC row.
                Assert.Equal(new[] { "CC" }, loader.Load("AX-10").Select(m => m.GetGenotype()));
            }

            // A tab-separated file without the model columns is rejected by the factory itself.
            var notAModelFile = Write("summary.txt", "probeset_id\tcall_rate", "AX-9\t99.1");
            Assert.Throws<InvalidDataException>(() => factory.CreatePriorFromFile(notAModelFile));
        }

        [Fact]
        public void ClusterPlotsToPdf_LaysTheImagesOutFourToAPage()
        {
            // Five 60 by 60 PNGs with red levels 0, 50, 100, 150 and 200, kept as byte arrays.
            var images = Enumerable.Range(0, 5).Select(i =>
            {
                using (var image = new Image<Rgba32>(60, 60, new Rgba32((byte)(50 * i), 0, 0)))
                using (var stream = new MemoryStream())
                {
                    image.SaveAsPng(stream);
                    return stream.ToArray();
                }
            }).ToList();
            var progress = new List<string>();
            var path = Path.Combine(_dir, "plots.pdf");

            // At 2 by 2 images per page, five images need two pages; the callback receives the
            // progress fraction and a text.
            var written = new SNPSummaryPdf(null, 2, 2, (fraction, text) => progress.Add(fraction + " " + text))
                .DrawDocument(path, images, 1, out string message, "Cluster Plots");

            Assert.True(written, message);
            var pdf = File.ReadAllText(path);
            Assert.StartsWith("%PDF", pdf);
            Assert.Equal(2, Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
            Assert.Equal(5, Regex.Matches(pdf, @"/Subtype\s*/Image\b").Count);
            Assert.Equal("1 Cluster Plots: Image 5 of 5", progress.Last());

            // A path in a folder that does not exist makes DrawDocument return false with a
            // message rather than throw.
            Assert.False(new SNPSummaryPdf(null, 2, 2, null).DrawDocument(Path.Combine(_dir, "missing", "plots.pdf"), images, 1, out message, "Cluster Plots"));
            Assert.NotEmpty(message);
        }

        /// <summary>Genotype groups as the cluster graph's group manager rebuilds them.</summary>
        private class GenotypeGroups : GroupManagerVM
        {
            /// <summary>
            /// Each rebuild makes new group objects for the same genotype names, so shapes must
            /// follow the genotype rather than the object.
            /// </summary>
            public void Rebuild(params string[] genotypes) => Groups = genotypes.Select((g, i) => (CustomGroup)new SimpleCustomGroup(g, i)).ToList();
            /// <summary>
            /// No row belongs to a group; the test needs only the group list.
            /// </summary>
            public override int GetGroupIndex(RowVM row) => -1;
            public override void UpdateGroups(List<RowVM> collection) { }
        }

        [Fact]
        public void GenotypeShapes_AfterTheGroupsAreRebuilt_KeepEachGenotypesShape()
        {
            var groups = new GenotypeGroups();
            groups.Rebuild("AA", "AB", "BB", "NoCall");
            var shapes = new GenotypeShapeManagerVM(groups);

            // A filter or sort of the sample table rebuilds the groups of the same genotypes.
            groups.Rebuild("AA", "AB", "BB", "NoCall", "OTV");

            // The four original genotypes keep their shapes, and the added OTV group takes the
            // next shape, PlusSign.
            Assert.Equal(new[] { GraphShape.Triangle, GraphShape.Circle, GraphShape.UpsideDown_Triangle, GraphShape.Rect, GraphShape.PlusSign },
                groups.Groups.Select(g => shapes.GetShape(g)));
        }
    }
}
