/*
 * Passes a lasso selection shape and modifier key state to handlers, and tests whether a point
 * lies inside the shape within a tolerance.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.CommonEventArgs {
  public class LassoSelectionEventArgs : EventArgs {
    private readonly Geometry _selection;
    private readonly Rect _selectionBounds;
    private readonly double _tolerance;
    public bool IsControlPressed { get; }
    public bool IsShiftPressed { get; }

    public LassoSelectionEventArgs(Geometry selection, Rect selectionBounds, double tolerance, 
        bool isControlPressed, bool isShiftPressed) {
      IsControlPressed = isControlPressed;
      IsShiftPressed = isShiftPressed;
      _selection = selection;
      _selectionBounds = selectionBounds;
      _tolerance = tolerance;
    }

    public bool IsSelected(
        double x, double y) {
      // A quick check of a square with sides of 2 × tolerance around the point runs first; for
      // example, tolerance 3 at (10,10) gives (7,7) to (13,13). The slower fill test runs only
      // when that square meets the selection bounds.
      Rect locationBounds = new Rect(x - _tolerance, y - _tolerance, _tolerance * 2, _tolerance * 2);
      return locationBounds.IntersectsWith(_selectionBounds) &&
        _selection.FillContains(new Point(x, y), _tolerance, ToleranceType.Absolute);
    }
  }
}
