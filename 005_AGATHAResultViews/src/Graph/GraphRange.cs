/*
 * Immutable numeric interval for graph axes, kept with Min no greater than Max. The public
 * constructor puts the bounds in order. Empty uses the private constructor to store NaN bounds.
 * Equality compares both bounds within double.Epsilon. Parse reads a "min,max" string and returns
 * the caller's fallback when the text does not parse.
 */
using DataAccess;
using System;

namespace AGATHA_ResultViews.Graph
{
    [Serializable]
    public struct GraphRange : IEquatable<GraphRange>, ICloneable
    {
        public static GraphRange Default
        {
            get { return new GraphRange(0, 10); }
        }

        public double Min { get; }
        public double Max { get; }

        public static GraphRange Empty
        {
            get { return new GraphRange(double.NaN, double.NaN, false); }
        }

        public bool IsEmpty
        {
            get { return double.IsNaN(Max) || double.IsNaN(Min); }
        }

        public double Length
        {
            get { return Max - Min; }
        }

        public bool IsZeroLength
        {
            // Length is 0 for a range such as (5, 5), so this returns true. A NaN length makes the
            // comparison false.
            get { return Length < double.Epsilon; }
        }

        public GraphRange(double min, double max)
        {
            Min = min;
            Max = max;

            // Swaps reversed input, so (10, 2) is stored as (2, 10). Comparisons with NaN are
            // false, so NaN bounds are never swapped.
            if (Min > Max)
            {
                var temp = Max;
                Max = Min;
                Min = temp;
            }
        }

        /// <summary>
        /// Stores both values exactly as given, without the ordering step. Empty uses this to keep
        /// its NaN bounds.
        /// </summary>
        private GraphRange(double min, double max, bool noExchange)
        {
            Min = min;
            Max = max;          
        }
        #region implementation of IEquatable
        public override bool Equals(object obj)
        {
            return obj != null && obj is GraphRange && Equals((GraphRange)obj);
        }

        public bool Equals(GraphRange other)
        {
            // Two Empty ranges compare unequal, because any difference involving NaN fails this
            // test.
            return Math.Abs(Min - other.Min) < double.Epsilon &&
                Math.Abs(Max - other.Max) < double.Epsilon;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public static bool operator ==(GraphRange range1, GraphRange range2)
        {
            return range1.Equals(range2);
        }

        public static bool operator !=(GraphRange range1, GraphRange range2)
        {
            return !range1.Equals(range2);
        }
        #endregion

        public override string ToString()
        {
            if (IsEmpty) return "(Empty)";
            return "(" + Min + ", " + Max + ")";
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public GraphRange Clone()
        {
            return new GraphRange(Min, Max);
        }

        private static bool Parse(string rangeString, out GraphRange range)
        {
            if (!string.IsNullOrEmpty(rangeString))
            {
                // Needs exactly two comma-separated parts, so "3,1" gives (1, 3), while "1,2,3" or
                // "5" fails.
                string[] strs = rangeString.Split(',');
                double min, max;
                if (strs.Length == 2 &&
                    Utils.TryParseDouble(strs[0], out min) &&
                    Utils.TryParseDouble(strs[1], out max))
                {
                    range = new GraphRange(min, max);
                    return true;
                }
            }
            // The public overload ignores this Default value when parsing fails and returns its
            // own defaultRange instead.
            range = Default;
            return false;
        }

        public static GraphRange Parse(string rangeString, GraphRange defaultRange)
        {
            GraphRange range;
            if (!Parse(rangeString, out range))
                return defaultRange;

            return range;
        }
    }
}
