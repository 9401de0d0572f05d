/*
 * Kinds of whole-genome-view track, covering plotted data as well as sample and data type names.
 */
namespace AGATHA_ResultViews.WholeGenomeView {
    public enum WGVTrackType {
        Dot,
        DotLine,
        Tiles,
        Segment,
        Histogram,
        SampleName,
        DataTypeName,
        Annotation,
        RegionFile,
        Info
    }

}
