/*
 * Cytoband Giemsa stain categories as named in cytoband data, plus unknown.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Cytoband {
    public enum GieStain {
        gneg,
        gpos50,
        gpos75,
        gpos25,
        gpos100,
        acen,
        gvar,
        stalk,
        unknown
    }
}
