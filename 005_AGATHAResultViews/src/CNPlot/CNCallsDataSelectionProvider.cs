/*
 * Reports a CNCallsData point as selected when the selection manager reports the RowVM held in its
 * Tag as selected. The Tag must be a RowVM for the cast to succeed.
 */
using AGATHA_ResultViews.CNPlot.Rendering;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNCallsDataSelectionProvider : IGraphPointSelectionProvider
    {
        private readonly SelectionManager _selectionManager;

        public CNCallsDataSelectionProvider(SelectionManager selectionManager)
        {
            _selectionManager = selectionManager;
        }

        public bool IsSelected(object data)
        {
            var callsData = (CNCallsData)data;
            return _selectionManager.IsSelected((RowVM) callsData.Tag);
        }
    }
}
