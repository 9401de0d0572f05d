/*
 * Carries the graph points picked in one selection along with the AddToSelection flag, which
 * receivers read when combining them with the current selection.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.CNPlot.Rendering;

namespace AGATHA_ResultViews.CNPlot
{
    public class PointsSelectionEventArgs : EventArgs
    {
        public IEnumerable<GraphPoint> SelectedPoints { get; private set; }

        public bool AddToSelection { get; }

        public PointsSelectionEventArgs(IEnumerable<GraphPoint> selectedPoints, bool addToSelection)
        {
            SelectedPoints = selectedPoints;
            AddToSelection = addToSelection;
        }
    }
}
