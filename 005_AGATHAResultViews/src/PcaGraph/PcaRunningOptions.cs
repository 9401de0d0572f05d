/*
 * Two scopes for a PCA run: Selected or All.
 */
namespace AGATHA_ResultViews.PcaGraph
{
    public enum PcaRunningOptions
    {
        Selected,
        All
    }
}
