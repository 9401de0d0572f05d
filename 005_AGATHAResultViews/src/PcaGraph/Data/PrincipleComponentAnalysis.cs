/*
 * Wraps the Accord PrincipalComponentAnalysis class. ComputePCA must run first to create the
 * analysis; until then the proportion getters and GenerateSamplePoints hit a null field. Sample
 * scores from up to the first three components become 3D points. These are shifted and scaled by
 * one shared factor so they fit into [0, targetMax]. PcaPoint3D pairs each scaled point with its
 * raw scores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Statistics.Analysis;
using System.Windows.Media.Media3D;
using System.Threading;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    public struct PcaPoint3D
    {
        public PcaPoint3D(Point3D originPoint, Point3D point)
        {
            OriginPoint = originPoint;
            Point = point;
        }
        public Point3D OriginPoint { get; }
        public Point3D Point { get; }
    }

    public class PrincipleComponentAnalysis
    {
        /// <summary>
        /// Column indexes of the Result matrix that are read as X, Y and Z below.
        /// </summary>
        public static readonly int X_AXIS_INDEX = 0;
        public static readonly int Y_AXIS_INDEX = 1;
        public static readonly int Z_AXIS_INDEX = 2;

        /// <summary>
        /// Null until ComputePCA has run on a non-empty matrix.
        /// </summary>
        private PrincipalComponentAnalysis _pca;

        /**
         *  Return the total proportion of the components that contribute to the eigen values
         **/
        public double GetTotalComponentProportions(int nAxis = 3)
        {
            var totalProportion = 0.0;

            // no more than three
            for (var axis = 0; axis < Math.Min(nAxis, _pca.ComponentProportions.Length); ++axis)
            {
                totalProportion += GetComponentProportion(axis);
            }

            return totalProportion;
        }

        /**
         * Return the proportion (in percentage) of the component that contribute to the eigen value
         **/
        public double GetComponentProportion(int axisIndex)
        {
            // An index beyond the available components yields 0 instead of throwing.
            if (axisIndex >= _pca.ComponentProportions.Length)
                return 0;

            // Fractions become percentages, so 0.42 gives 42.
            return _pca.ComponentProportions[axisIndex] * 100.0;
        }

        /**
         *  Generate the points of the samples with coordinates normalized to [0, targetMax]
         *  This is used to draw the points in 3D view
         * */
        public List<PcaPoint3D> GenerateSamplePoints(double targetMax = 10.0)
        {
            var origPoints = new List<Point3D>();

            var sampleSize = _pca.Result.GetLength(0);
            var componentSize = _pca.Result.GetLength(1);
            for (var i = 0; i < sampleSize; ++i)
            {
                // A missing second or third component becomes 0, so one-component data lies along
                // the X axis.
                origPoints.Add(new Point3D(
                    _pca.Result[i, 0],
                    componentSize > 1 ? _pca.Result[i, 1] : 0,
                    componentSize > 2 ? _pca.Result[i, 2] : 0));
            }

            // A single min and max are taken over all three coordinates, not per axis. Every axis
            // is scaled alike, which keeps relative distances.
            double max = double.MinValue;
            double min = double.MaxValue;
            origPoints.ForEach(p =>
            {
                max = Math.Max(max, p.X);
                max = Math.Max(max, p.Y);
                max = Math.Max(max, p.Z);
                min = Math.Min(min, p.X);
                min = Math.Min(min, p.Y);
                min = Math.Min(min, p.Z);
            });

            // A range under 0.00001 uses a divisor of 1 to avoid division by zero. Otherwise, with
            // min -5, max 15 and targetMax 10, the ratio is 0.5, so -5 maps to 0 and 15 maps to
            // 10.
            var range = max - min;

            // get the ratio of  the diff of existing max range and target max range 
            var ratio = targetMax / (Math.Abs(range) < 0.00001 ? 1 : range);

            // normalize the points
            var normPoints = new List<PcaPoint3D>();
            // Each point keeps its unscaled score as OriginPoint beside the scaled Point.
            origPoints.ForEach(p => normPoints.Add(
                new PcaPoint3D(
                    p,
                    new Point3D(
                        (p.X - min) * ratio,
                        (p.Y - min) * ratio,
                        (p.Z - min) * ratio))));

            return normPoints;
        }

        /// <summary>
        /// takes data and performs PCA
        /// </summary>
        internal void ComputePCA(double[][] data, ProgressReporter progressReporter, CancellationToken cancellationToken)
        {
            // Needs at least one row and a non-empty first row; the row check comes first, so
            // data[0] is never read on an empty array.
            if(data.GetLength(0) > 0 && data[0].GetLength(0) > 0)
            {
                progressReporter.SetMessage($"Computing PCA on a {data.GetLength(0)} X {data[0].GetLength(0)} matrix.  This can take several minutes.  No, really.");
                // Center mean-centers each column without scaling it to unit variance.
                _pca = new PrincipalComponentAnalysis(data, AnalysisMethod.Center);
                // Lets the caller's token interrupt the lengthy Compute call.
                _pca.Token = cancellationToken;
                _pca.Compute();
            }
            else
            {
                // The same guard on data[0] lets an empty outer array report 0 columns in the
                // message instead of throwing.
                var columnCount = data.GetLength(0) > 0 ? data[0].GetLength(0) : 0;
                throw new ArgumentException($"Unable to compute PCA on a matrix where one or both dimensions are zero. Received a {data.GetLength(0)} X {columnCount} matrix.\n" +
                    "This may indicate that there weren't any segments in the samples that were selected.");
            }
        }

    }
}
