/*
 * Carries a clicked point and whether Control and Shift were held; all values are fixed when the
 * object is created.
 */
using System;
using System.Windows;

namespace AGATHA_ResultViews.CommonEventArgs
{
    public class PointClickedEventArgs : EventArgs
    {
        public Point Location { get; }
        public bool ControlPressed { get; }
        public bool ShiftPressed { get; }

        public PointClickedEventArgs(Point location, bool controlPressed, bool shiftPressed)
        {
            Location = location;
            ControlPressed = controlPressed;
            ShiftPressed = shiftPressed;
        }
    }
}
