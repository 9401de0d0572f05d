/*
 * Holds per-graph-type rules and axis-range arithmetic for the graph views. The switch methods
 * work as parallel tables. For each GraphType they say whether X and Y columns are used, give
 * their labels, say whether they must be numeric, and give a default graph name. Each one throws
 * NotSupportedException for a type it does not list, so a new type must be added to all of them.
 * IsGraphColumnsValid combines these tables to check a chosen column pair. The range helpers get a
 * range from row values, clamp it for known bounded columns, widen it to round bounds and enforce
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews
{
    public static class GraphHelper
    {
        /// <summary>
        /// ClusterGraph is the only listed type without an X column, and its X label is null to
        /// match.
        /// </summary>
        public static bool HasColumnX(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return true;

                case GraphType.BoxPlot:
                    return true;

                case GraphType.PlateView:
                    return true;

                case GraphType.MegaRegionCNPlot:
                    return true;

                case GraphType.HeatMap:
                    return true;

                case GraphType.ClusterGraph:
                    return false;

                case GraphType.CNPlot:
                    return true;

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        /// <summary>
        /// PlateView, ClusterGraph and CNPlot use no Y column, so IsGraphColumnsValid ignores the Y
        /// argument for them.
        /// </summary>
        public static bool HasColumnY(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return true;

                case GraphType.BoxPlot:
                    return true;

                case GraphType.PlateView:
                    return false;

                case GraphType.MegaRegionCNPlot:
                    return true;

                case GraphType.HeatMap:
                    return true;

                case GraphType.ClusterGraph:
                    return false;

				case GraphType.CNPlot:
					return false;

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        public static string GetColumnXLabel(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return "X-axis";

                case GraphType.BoxPlot:
                    return "Group By";

                case GraphType.PlateView:
                    return "Metric";

                case GraphType.MegaRegionCNPlot:
                    return "CN Region";

                case GraphType.HeatMap:
                    return "Position";

                case GraphType.ClusterGraph:
                    return null;

                case GraphType.CNPlot:
                    return "zensaro-plate-barcode";

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        public static string GetColumnYLabel(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return "Y-axis";

                case GraphType.BoxPlot:
                    return "Y-axis";

                case GraphType.PlateView:
                    return "Metric";

                case GraphType.MegaRegionCNPlot:
                    return "Y-axis";

                case GraphType.HeatMap:
                    return "Y-axis";

                case GraphType.ClusterGraph:
                    return null;
                
                case GraphType.CNPlot:
                    return "MedianLog2Ratio";

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        /// <summary>
        /// Only ScatterPlot and HeatMap require a numeric X column. This answer only matters where
        /// HasColumnX is true.
        /// </summary>
        public static bool IsColumnXNumericOnly(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return true;

                case GraphType.BoxPlot:
                    return false;

                case GraphType.PlateView:
                    return false;

                case GraphType.MegaRegionCNPlot:
                    return false;

                case GraphType.HeatMap:
                    return true;

                case GraphType.ClusterGraph:
                    return false;

                case GraphType.CNPlot:
                    return false;

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        /// <summary>
        /// HeatMap accepts a non-numeric Y column. ScatterPlot, BoxPlot, MegaRegionCNPlot and
        /// CNPlot require a numeric one.
        /// </summary>
        public static bool IsColumnYNumericOnly(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return true;

                case GraphType.BoxPlot:
                    return true;

                case GraphType.PlateView:
                    return false;

                case GraphType.MegaRegionCNPlot:
                    return true;

                case GraphType.HeatMap:
                    return false;

                case GraphType.ClusterGraph:
                    return false;

                case GraphType.CNPlot:
                    return true;

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        public static String GetDefaultGraphName(GraphType graphType)
        {
            switch (graphType)
            {
                case GraphType.ScatterPlot:
                    return "SP";

                case GraphType.BoxPlot:
                    return "BP";

                case GraphType.PlateView:
                    return "PV";

                case GraphType.MegaRegionCNPlot:
                    return "Mega CP";

                case GraphType.HeatMap:
                    return "Heat Map";

                case GraphType.ClusterGraph:
                    return "Cluster Plot";

                case GraphType.CNPlot:
                    return "CN Plot";

                default:
                    throw new NotSupportedException($"The graph type \"{graphType}\" is not supported.");
            }
        }

        /// <summary>
        /// An axis is checked only when the graph type uses it, so an unused axis may be null. For
        /// example, PlateView passes with any non-null X column and a null Y. ScatterPlot fails if
        /// its X column is not numeric.
        /// </summary>
        public static bool IsGraphColumnsValid(GraphType graphType, ColumnVM columnX, ColumnVM columnY)
        {
            if (HasColumnX(graphType))
            {
                if (columnX == null)
                {
                    return false;
                }

                if (IsColumnXNumericOnly(graphType) && !columnX.IsNumericColumn)
                {
                    return false;
                }
            }

            if (HasColumnY(graphType))
            {
                if (columnY == null)
                {
                    return false;
                }

                if (IsColumnYNumericOnly(graphType) && !columnY.IsNumericColumn)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans the rows and skips any the retriever cannot read, as well as NaN values. The
        /// sentinels start inverted, so the first real value replaces both.
        /// </summary>
        public static void GetMaxMin(IValueRetriever<float> retriever, IEnumerable<RowVM> collection, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;

            foreach (var row in collection)
            {
                float value;
                if (retriever.TryGetValue(row, out value))
                {
                    if (!float.IsNaN(value))
                    {
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }
            }

            // A difference below float.Epsilon means exact equality here. So this fires when a
            // sentinel was never replaced, meaning there was no usable value.
            if (Math.Abs(min - float.MaxValue) < float.Epsilon || Math.Abs(max - float.MinValue) < float.Epsilon)
            {
                //This will happen if no nummers at all
                min = (float)GraphRange.Default.Min;
                max = (float)GraphRange.Default.Max;
                return;
            }

            // When all values are equal, zero gets the default range and any other value v becomes
            // 0 to 2v. For example, every value 5 gives 0 to 10.
            if (Math.Abs(min - max) < float.Epsilon)
            {
                if (Math.Abs(min) < float.Epsilon)
                {
                    min = (float)GraphRange.Default.Min;
                    max = (float)GraphRange.Default.Max;
                    return;
                }
                else
                {
                    min = min - min;
                    max = max + max;
                }
            }
        }

        /// <summary>
        /// Clamps the range for columns whose values have fixed bounds, matching the key
        /// case-insensitively: 0 to 1 for the DQC column and 0 to 100 for the listed rate and
        /// percentage columns. Only ends outside the bounds are cut, so -5 to 120 on call_rate
        /// becomes 0 to 100. A null column or any other key returns the range unchanged.
        /// </summary>
        public static GraphRange CapRange(GraphRange range, ColumnVM column)
        {
            if (column == null)
            {
                return range;
            }

            if (column.ColumnKey.Equals("axiom_dishqc_DQC", StringComparison.OrdinalIgnoreCase))
            {
                return new GraphRange(Math.Max(0, range.Min), Math.Min(1, range.Max));
            }
            else if (
                column.ColumnKey.Equals("call_rate", StringComparison.OrdinalIgnoreCase)
                || column.ColumnKey.Equals("qc_call_rate", StringComparison.OrdinalIgnoreCase)
                || column.ColumnKey.Equals("qc_het_rate", StringComparison.OrdinalIgnoreCase)
                || column.ColumnKey.Equals("het_rate", StringComparison.OrdinalIgnoreCase)
                || column.ColumnKey.Equals("plate_qc_averagecallrate", StringComparison.OrdinalIgnoreCase)
                || column.ColumnKey.Equals("plate_qc_percentsamplespassed", StringComparison.OrdinalIgnoreCase)
                )
            {
                return new GraphRange(Math.Max(0, range.Min), Math.Min(100, range.Max));
            }

            return range;
        }

        /// <summary>
        /// Picks a precision from one fifth of the span. A fifth of 1 or more snaps to whole
        /// numbers; smaller spans snap to steps of 0.5, 0.05, 0.005 or 0.0005. For example, 0.12 to
        /// 0.87 has a fifth of 0.15, so it uses one decimal and becomes 0 to 1. Spans under 0.0005
        /// are returned unchanged.
        /// </summary>
        public static GraphRange RoundToNiceRange(GraphRange range)
        {
            double delta = (range.Max - range.Min)/5d;
            if (delta >= 1d)
            {
                return new GraphRange(Math.Floor(range.Min), Math.Ceiling(range.Max));
            }
            else if (delta >= 0.1)
            {
                return RoundToNiceRange(range, 1);
            }
            else if (delta >= 0.01)
            {
                return RoundToNiceRange(range, 2);
            }
            else if (delta >= 0.001)
            {
                return RoundToNiceRange(range, 3);
            }
            else if (delta >= 0.0001)
            {
                return RoundToNiceRange(range, 4);
            }

            return range;
        }

        /// <summary>
        /// Min is rounded down and max up, so the result contains the input range.
        /// </summary>
        private static GraphRange RoundToNiceRange(GraphRange range, int numberOfDecimal)
        {
            return new GraphRange(RoundToNiceNumber(range.Min, numberOfDecimal, false), RoundToNiceNumber(range.Max, numberOfDecimal, true));
        }

        /// <summary>
        /// Works in units of 10 to the power of minus numberOfDecimal. It snaps to a multiple of 5,
        /// then steps by 5 until the value lies on the requested side. A negative value is
        /// mirrored, so its magnitude is rounded the other way. For example, -0.23 with one decimal
        /// rounding down has magnitude 2.3, which rounds up to 5, giving -0.5.
        /// </summary>
        private static double RoundToNiceNumber(double value, int numberOfDecimal, bool roundUp)
        {
            bool negative = value < 0;
            if (negative)
            {
                value = Math.Abs(value);
                roundUp = !roundUp;
            }

            double multiple = Math.Pow(10, numberOfDecimal);
            double scaled = value * multiple;
            // Math.Round can land on either side of scaled, so the loops below correct the
            // direction.
            double scaledRounded = Math.Round(scaled/5)*5;

            if (roundUp)
            {
                while(scaledRounded < scaled)
                {
                    scaledRounded += 5;
                }
            }
            else
            {
                while (scaledRounded > scaled)
                {
                    scaledRounded -= 5;
                }
            }

            if(!negative)
            {
                return scaledRounded/multiple;
            }

            return -scaledRounded/multiple;
        }

        /// <summary>
        /// Orders the ends and pulls both into minValue to maxValue where those are given. It can
        /// then make the range symmetric about zero, and it widens a zero-width range. For example,
        /// 3 to -2 with minValue 0 becomes 0 to 3, or -3 to 3 with absoluteMinMax.
        /// </summary>
        public static GraphRange CheckRange(GraphRange range, double? minValue, double? maxValue, bool absoluteMinMax)
        {
            double min = range.Min;
            double max = range.Max;
            if (min > max)
            {
                max = range.Min;
                min = range.Max;
            }
            if (minValue.HasValue)
            {
                if (min < minValue.Value)
                {
                    min = minValue.Value;
                }
                if (max < minValue.Value)
                {
                    max = minValue.Value;
                }
            }
            if (maxValue.HasValue)
            {
                if (min > maxValue.Value)
                {
                    min = maxValue.Value;
                }
                if (max > maxValue.Value)
                {
                    max = maxValue.Value;
                }
            }
            if(absoluteMinMax)
            {
                double ma = Math.Max(Math.Abs(min), Math.Abs(max));
                min = -ma;
                max = ma;
            }
            // Double.Epsilon is the smallest positive double, so this holds only when the ends are
            // exactly equal. For example, 5 to 5 becomes 4 to 5.
            if (Math.Abs(min - max) < Double.Epsilon)
            {
                min -= 1;
                max = min + 1;
            }
            return new GraphRange(min, max);
        }
    }
}
