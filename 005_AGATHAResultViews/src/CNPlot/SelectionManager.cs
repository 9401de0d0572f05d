/*
 * Answers whether a row is selected by searching a read-only collection. Since that collection
 * wraps a list, changes made to the underlying list are reflected here.
 */
using System.Collections.ObjectModel;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.CNPlot
{
    public class SelectionManager
    {
        private readonly ReadOnlyCollection<RowVM> _selectedRows;

        public SelectionManager(ReadOnlyCollection<RowVM> selectedRows)
        {
            _selectedRows = selectedRows;
        }

        public bool IsSelected(RowVM row)
        {
            // A linear search that uses the row's equality, so the cost grows with the number of
            // selected rows.
            return _selectedRows.Contains(row);
        }
    }
}
