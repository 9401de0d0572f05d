/*
 * Turns a genomic span and a pixel width into a horizontal scale in pixels per base. It returns 0
 * when the width is negative, when Start is not below Stop, or when the ratio comes out infinite.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    public static class GenomicLocationExtensions
    {
        public static double GetWGVScaleX(this GenomicLocation location, int width)
        {
            if (width < 0)
            {
                return 0;
            }

            if (location.Start >= location.Stop)
            {
                return 0;
            }

            var scale = width / (double) location.Length;
            if (double.IsInfinity(scale))
            {
                return 0;
            }

            return scale;
        }
    }
}
