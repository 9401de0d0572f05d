/*
 * Event data for a set of selected sample rows, with a flag saying whether they are added to the
 * selection.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.CNPlot;

public class SamplesSelectionEventArgs : EventArgs
{
    public IEnumerable<RowVM> SelectedRows { get; }
    public bool AddToSelection { get; }

    public SamplesSelectionEventArgs(IEnumerable<RowVM> selectedRows, bool addToSelection)
    {
        SelectedRows = selectedRows;
        AddToSelection = addToSelection;
    }
}
