// Stand-in for Accord.Statistics.Analysis.PrincipalComponentAnalysis of the Accord.NET framework
// (not served by any registry): the members that the PCA view calls, computed with
// MathNet.Numerics through a singular value decomposition of the centred (or standardised) data.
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
        Center = 0,
        /// <summary>Subtract each column's mean and divide by its standard deviation.</summary>
        Standardize = 1
    }

    public class PrincipalComponentAnalysis
    {
        private readonly double[][] _source;
        private readonly AnalysisMethod _method;

        public PrincipalComponentAnalysis(double[][] data, AnalysisMethod method)
        {
            _source = data ?? throw new ArgumentNullException(nameof(data));
            _method = method;
        }

        /// <summary>
        /// Cancels Compute (it throws OperationCanceledException).
        /// </summary>
        public CancellationToken Token { get; set; }

        /// <summary>
        /// Variance of the data along each component, largest first.
        /// </summary>
        public double[] Eigenvalues { get; private set; }

        /// <summary>
        /// Share of the total variance of each component (they sum to 1).
        /// </summary>
        public double[] ComponentProportions { get; private set; }

        /// <summary>
        /// The source rows projected on the components: one row per sample, one column per component.
        /// </summary>
        public double[,] Result { get; private set; }

        /// <summary>
        /// The components as columns (the right singular vectors of the prepared data).
        /// </summary>
        public double[,] ComponentVectors { get; private set; }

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
                double sd = 1.0;
                if (_method == AnalysisMethod.Standardize && rows > 1)
                {
                    sd = Math.Sqrt(column.Sum(v => (v - mean) * (v - mean)) / (rows - 1));
                    if (sd == 0) sd = 1.0;
                }
                matrix.SetColumn(c, column.Map(v => (v - mean) / sd));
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
            Eigenvalues = eigenvalues;
            ComponentProportions = eigenvalues.Select(e => total > 0 ? e / total : 0).ToArray();

            var vectors = svd.VT.Transpose().SubMatrix(0, cols, 0, components);
            ComponentVectors = vectors.ToArray();
            Result = (matrix * vectors).ToArray();
        }
    }
}
