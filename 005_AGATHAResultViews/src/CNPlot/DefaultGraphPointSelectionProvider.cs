/*
 * Selection provider that reports no point as selected, whatever the data.
 */
namespace AGATHA_ResultViews.CNPlot
{
    internal class DefaultGraphPointSelectionProvider : IGraphPointSelectionProvider
    {
        public bool IsSelected(object data)
        {
            return false;
        }
    }
}
