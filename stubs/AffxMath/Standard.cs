// Stand-in for the array maker's math library AffxMath (not served by any registry): the
// Standard statistics that the result viewer calls, here the percentile of a list of values.
using System;
using System.Collections.Generic;

namespace AffxMath
{
    public static class Standard
    {
        /// <summary>
        /// Returns the percentile <paramref name="fraction"/> (0..1) of the values, interpolating
        /// linearly between the two closest ranks of the sorted values (rank = fraction * (n - 1)).
        /// </summary>
        public static float Percentile(List<float> values, float fraction)
        {
            if (values == null || values.Count == 0) throw new ArgumentException("No values to take a percentile of.", nameof(values));
            if (fraction < 0f || fraction > 1f) throw new ArgumentOutOfRangeException(nameof(fraction));

            var sorted = new List<float>(values);
            sorted.Sort();

            double rank = fraction * (sorted.Count - 1);
            int lower = (int)Math.Floor(rank);
            int upper = Math.Min(lower + 1, sorted.Count - 1);
            double weight = rank - lower;
            return (float)(sorted[lower] + (sorted[upper] - sorted[lower]) * weight);
        }
    }
}
