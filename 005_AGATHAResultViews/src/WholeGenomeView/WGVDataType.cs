/*
 * Kinds of data that whole-genome-view tracks can show.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    public enum WGVDataType
    {
        Probeset,
        ReproSeqTiles,
        Segment,
        Histogram,
        Region,
        Annotation
    }
}
