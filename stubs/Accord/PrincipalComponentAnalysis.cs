// Stand-in for Accord.Statistics.Analysis.PrincipalComponentAnalysis of the Accord.NET framework
// (not served by any registry): the members that the PCA view calls, computed with
// MathNet.Numerics through a singular value decomposition of the centred data.
using System;
using System.Linq;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Statistics.Analysis
{
    /// <summary>
    /// How the source columns are prepared before the decomposition.
    /// </summary>
    public enum AnalysisMethod
    {
        /// <summary>Subtract each column's mean.</summary>
        Center = 0
    }

    public class PrincipalComponentAnalysis
    {
        private readonly double[][] _source;

        public PrincipalComponentAnalysis(double[][] data, AnalysisMethod method)
        {
            _source = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Cancels Compute (it throws OperationCanceledException).
        /// </summary>
        public CancellationToken Token { get; set; }

        /// <summary>
        /// Share of the total variance of each component (they sum to 1).
        /// </summary>
        public double[] ComponentProportions { get; private set; }

        /// <summary>
        /// The source rows projected on the components: one row per sample, one column per component.
        /// </summary>
        public double[,] Result { get; private set; }

        public void Compute()
        {
            Token.ThrowIfCancellationRequested();

            int rows = _source.Length;
            int cols = rows > 0 ? _source[0].Length : 0;
            var matrix = Matrix<double>.Build.DenseOfRowArrays(_source);

            for (int c = 0; c < cols; ++c)
            {
                var column = matrix.Column(c);
                double mean = column.Average();
                matrix.SetColumn(c, column.Map(v => v - mean));
            }

            Token.ThrowIfCancellationRequested();
            var svd = matrix.Svd(true);
            Token.ThrowIfCancellationRequested();

            int components = Math.Min(rows, cols);
            var singular = svd.S;
            var eigenvalues = new double[components];
            for (int i = 0; i < components; ++i)
            {
                eigenvalues[i] = singular[i] * singular[i] / Math.Max(1, rows - 1);
            }
            double total = eigenvalues.Sum();
            ComponentProportions = eigenvalues.Select(e => total > 0 ? e / total : 0).ToArray();

            var vectors = svd.VT.Transpose().SubMatrix(0, cols, 0, components);
            Result = (matrix * vectors).ToArray();
        }
    }
}
