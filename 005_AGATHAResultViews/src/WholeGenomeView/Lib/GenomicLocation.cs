/*
 * Models a span of genome positions as a Start–Stop pair of longs and provides ordering, equality,
 * overlap tests, clipping, pixel scaling, display formatting and parsing. Overlap tests treat Stop
 * as exclusive, so spans that only touch do not overlap, and Length is simply Stop minus Start.
 * Nothing checks that Start is at most Stop, so callers such as GetScaleX guard against reversed
 * spans themselves.
 */
using System;
using System.Linq;

namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    public struct GenomicLocation: IComparable<GenomicLocation>, IEquatable<GenomicLocation>
    {
        public long Start { get; }

        public long Stop { get; }

        public long Length { get { return this.Stop - this.Start; } }

        public GenomicLocation(long start, long end)
        {
            this.Start = start;
            this.Stop = end;
        }

        /// <summary>
        /// Returns the intersection with the given bounds, e.g. 100–200 capped to 150–300 gives
        /// 150–200; if they do not meet, Start ends up greater than Stop.
        /// </summary>
        public GenomicLocation CapLocation(long start, long stop)
        {
            var s = Math.Max(start, this.Start);
            var e = Math.Min(stop, this.Stop);
            return new GenomicLocation(s, e);
        }

        /// <summary>
        /// Sorts by Start, breaking ties by Stop, so 5–10 sorts before 5–20.
        /// </summary>
        public int CompareTo(GenomicLocation other)
        {
            var value = this.Start.CompareTo(other.Start);
            if (value == 0)
                return this.Stop.CompareTo(other.Stop);
            return value;
        }

        /// <summary>
        /// Stop is exclusive here: 0–10 and 10–20 do not overlap because 10 &gt; 10 is false.
        /// </summary>
        public bool Overlaps(GenomicLocation location)
        {
            if (location.Start <= this.Start)
            {
                return location.Stop > this.Start;
            }
            return location.Start < this.Stop;
        }

        public static bool Overlaps(long start1, long end1, long start2, long end2 )
        {
            if (start2 <= start1)
            {
                return end2 > start1;
            }
            return start2 < end1;
        }

        /// <summary>
        /// Gives units of width per genome position, e.g. width 500 over 100–1100 gives 0.5;
        /// negative widths and empty or reversed spans give 0.
        /// </summary>
        public double GetScaleX(int width)
        {
            if (width < 0 || this.Start >= this.Stop)
                return 0;

            var length = this.Stop - this.Start;
            var scale  = (double)width / (double)length;
            return double.IsInfinity(scale) ? 0 : scale;
        }

        public override string ToString()
        {
            return this.Start.ToString() + " - " + this.Stop.ToString();
        }

        /// <summary>
        /// A chromosome name lacking a "chr" prefix (any case) gets one, and a null or empty name
        /// yields only the range.
        /// </summary>
        public static string ToFormattedString(string chromosome, GenomicLocation location)
        {
            if ((!string.IsNullOrEmpty(chromosome) && !chromosome.StartsWith("chr", StringComparison.OrdinalIgnoreCase) ))
                chromosome = "chr" + chromosome;
            // Values of 1000 or more get culture-specific group separators; smaller values use
            // plain ToString because "#,###" renders 0 as an empty string.
            var start = location.Start < 1000 ? location.Start.ToString() : location.Start.ToString("#,###");
            var stop  = location.Stop < 1000  ? location.Stop.ToString()  : location.Stop.ToString("#,###"); 

            if (!string.IsNullOrEmpty(chromosome))
                return chromosome + ": " + start + " - " + stop;
            return start + " - " + stop;
        }

        /// <summary>
        /// Needs exactly two parts, e.g. "100-200" with '-' gives 100–200; a negative number with
        /// that separator splits into too many parts and fails. On failure the output is the
        /// default 0–0.
        /// </summary>
        public static bool TryParse(string s, char separtor, out GenomicLocation location)
        { 
            if (string.IsNullOrEmpty(s))
            {
                location = new GenomicLocation();
                return false;
            }

            var numbers = s.Split(separtor);
            if (numbers.Length != 2)
            {
                location = new GenomicLocation();
                return false;
            }

            long start, stop;
            if (long.TryParse(numbers[0], out start) && long.TryParse(numbers[1], out stop))
            {
                location = new GenomicLocation(start, stop);
                return true;
            }

            location = new GenomicLocation();
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is GenomicLocation obj2)
                return this.Equals(obj2);

            return false;
        }

        public bool Equals(GenomicLocation other)
        {
            return this.Start == other.Start && this.Stop == other.Stop;
        }

        public override int GetHashCode()
        {
            return this.Start.GetHashCode() ^ this.Stop.GetHashCode();
        }

        public static bool operator ==(GenomicLocation location1, GenomicLocation location2)
        {
            return location1.Equals(location2);
        }

        public static bool operator !=(GenomicLocation location1, GenomicLocation location2)
        {
            return !location1.Equals(location2);
        }
    }
}
