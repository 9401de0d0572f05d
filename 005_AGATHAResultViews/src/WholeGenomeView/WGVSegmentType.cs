/*
 * Segment categories: CN, LOH, Mosaicism and SOM.
 */
namespace AGATHA_ResultViews.WholeGenomeView {
    public enum WGVSegmentType {
        CN,
        LOH,
        Mosaicism,
        SOM
    }
}
