/*
 * Whether whole-genome-view tracks are sorted by sample or by data type.
 */
namespace AGATHA_ResultViews.WholeGenomeView {
    public enum WGVSortMode {
        BySample,
        ByDataType
    }
}
