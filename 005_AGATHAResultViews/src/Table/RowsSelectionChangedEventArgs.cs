/*
 * Event data carrying one flag, set at construction and settable later, that tells handlers
 * whether rows are selected.
 */
using System;

namespace AGATHA_ResultViews.Table
{
    public class RowsSelectionChangedEventArgs : EventArgs
    {
        public RowsSelectionChangedEventArgs(bool hasSelection)
        {
            HasSelection = hasSelection;
        }
        public bool HasSelection { get; set; }
    }
}
