namespace AGATHA_ResultViews.ClusterGraph
{
    public enum ClusterType
    {
        Diploid,
        Haploid,
        OTV
    }

    public enum ClusterGenoType
    {
        AA,
        BB,
        AB,
        A,
        B,
        OTV,
        Other
    }

    public enum ClusterModelType
    {
        Prior,
        Posterior
    }
}

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// One cluster of a prior or posterior model in graph units: the mean and the covariance of X
    /// and Y, drawn as the ellipse of one standard deviation along the principal axes (SDx and SDy,
    /// turned by Radians).
    /// </summary>
    public class ClusterModel
    {
        public float MeanX { get; }
        public float VarX { get; }
        public float MeanY { get; }
        public float VarY { get; }
        public float CovXY { get; }

        public ClusterModelType Type { get; }
        public ClusterGenoType GenoType { get; }
        /// <summary>
        /// The genotype as the model file names it, e.g. "CC" for a multi-allelic cluster.
        /// </summary>
        public string OriginalGenotype { get; }

        /// <summary>
        /// Defaults to 2, so a model counts as diploid until CopyNumber is set to 1.
        /// </summary>
        public int CopyNumber { get; set; } = 2;
        public string SnpId { get; set; }
        public string FileName { get; set; }
        public int LineNumber { get; set; }

        /// <summary>
        /// Haploid for copy number 1, diploid otherwise.
        /// </summary>
        public ClusterType ModelType => CopyNumber == 1 ? ClusterType.Haploid : ClusterType.Diploid;

        public double Radians { get; }
        public double SDx { get; }
        public double SDy { get; }

        /// <summary>
        /// The pen the ellipse was last drawn with.
        /// </summary>
        public System.Windows.Media.Pen Pen { get; set; }

        public ClusterModel(float meanX, float varX, float meanY, float varY, float covXY,
            ClusterModelType type, ClusterGenoType genoType, string originalGenotype)
        {
            MeanX = meanX;
            VarX = varX;
            MeanY = meanY;
            VarY = varY;
            CovXY = covXY;
            Type = type;
            GenoType = genoType;
            // A null name falls back to the enum name, so OriginalGenotype is never null after
            // construction. GetGenotype relies on this for Other.
            OriginalGenotype = originalGenotype ?? genoType.ToString();

            // The principal axes of the covariance matrix [[varX, covXY], [covXY, varY]]: Radians
            // is the angle of the first axis, SDx and SDy the square roots of the variances along
            // the two axes.
            Radians = 0.5 * System.Math.Atan2(2.0 * covXY, varX - varY);
            // Radians lies in (-π/2, π/2]. For example, varX = varY = 1 and covXY = 0.5 give
            // Radians = π/4, along = 1.5 and across = 0.5, so SDx ≈ 1.22 and SDy ≈ 0.71.
            double cos = System.Math.Cos(Radians);
            double sin = System.Math.Sin(Radians);
            double along = varX * cos * cos + 2.0 * covXY * sin * cos + varY * sin * sin;
            double across = varX * sin * sin - 2.0 * covXY * sin * cos + varY * cos * cos;
            // Rounding can leave a variance slightly below zero. Clamping it keeps Math.Sqrt from
            // returning NaN.
            SDx = System.Math.Sqrt(System.Math.Max(0.0, along));
            SDy = System.Math.Sqrt(System.Math.Max(0.0, across));
        }

        /// <summary>
        /// The genotype name used for colours and legends: the common name (AA, AB, BB, A, B, OTV)
        /// or, for any other cluster, the name from the model file.
        /// </summary>
        public string GetGenotype()
        {
            return GenoType == ClusterGenoType.Other ? OriginalGenotype : GenoType.ToString();
        }
    }
}
