/*
 * Maps each probeset data type to a lowercase text key, such as Log2Ratio to "log2ratio".
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView.Probeset
{
    public static class WGVProbesetDataTypeExtensions
    {
        public static string GetStringDescription(this WGVProbesetDataType probesetDataType)
        {
            switch (probesetDataType)
            {
                case WGVProbesetDataType.Baf:
                    return "baf";
                case WGVProbesetDataType.CopyNumber:
                    return "copynumber";
                case WGVProbesetDataType.Log2Ratio:
                    return "log2ratio";
                case WGVProbesetDataType.WeightedLog2Ratio:
                    return "weightedlog2ratio";
                case WGVProbesetDataType.SmoothSignal:
                    return "smoothsignal";
                // Any member without a case returns its enum name as written, not in the lowercase
                // form of the keys above.
                default:
                    return probesetDataType.ToString();
            }
        }
    }
}
