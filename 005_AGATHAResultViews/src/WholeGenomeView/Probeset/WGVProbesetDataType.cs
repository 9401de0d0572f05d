/*
 * Kinds of probeset data, with byte as the underlying type.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Probeset {
    public enum WGVProbesetDataType : byte {
        Baf,
        CopyNumber,
        Log2Ratio,
        WeightedLog2Ratio,
        SmoothSignal
    }
}
