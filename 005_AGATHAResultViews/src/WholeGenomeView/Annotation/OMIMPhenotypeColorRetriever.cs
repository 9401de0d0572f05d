/*
 * Reuses the base map-key coloring but reads the omimPhenoMapKey column.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

public class OMIMPhenotypeColorRetriever : OMIMGeneColorRetriever
{
    /// <inheritdoc />
    protected override string GetMapColKey()
    {
        return "omimPhenoMapKey";
    }
}
