// Stand-in for AffxMath's AxiomTransforms (the array maker's math library, not served by any
// registry): the transform of a pair of allele signals into the cluster-graph coordinates.
using System;

namespace AffxMath
{
    public class AxiomTransforms
    {
        private readonly string _transform;
        private readonly float _k;

        /// <summary>
        /// transform "mva": log ratio log2(a) - log2(b) against the mean log2 signal;
        /// "ccs": contrast asinh(k (a - b) / (a + b)) / asinh(k) against the mean log2 signal.
        /// </summary>
        public AxiomTransforms(string transform, float k)
        {
            _transform = (transform ?? string.Empty).ToLowerInvariant();
            if (_transform != "mva" && _transform != "ccs")
                throw new ArgumentException("Unknown transform: " + transform, nameof(transform));
            _k = k;
        }

        public float TransformLogRatio(float a, float b)
        {
            if (_transform == "ccs")
                return (float)(Asinh(_k * (a - b) / (a + b)) / Asinh(_k));
            return (float)(Math.Log(a, 2.0) - Math.Log(b, 2.0));
        }

        public float TransformStrength(float a, float b)
        {
            return (float)((Math.Log(a, 2.0) + Math.Log(b, 2.0)) / 2.0);
        }

        private static double Asinh(double x)
        {
            return Math.Log(x + Math.Sqrt(x * x + 1.0));
        }
    }
}
