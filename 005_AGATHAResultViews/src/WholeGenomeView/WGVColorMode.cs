/*
 * Whether whole-genome-view data is colored by sample or by data type.
 */
namespace AGATHA_ResultViews.WholeGenomeView {
    public enum WGVColorMode {
        BySample,
        ByDataType
    }
}
