/*
 * Carries a clicked point's location and whether Control and Shift were held to event handlers.
 * All values are set once in the constructor.
 */
using System;
using System.Windows;

namespace AGATHA_ResultViews.Common {

    public class PointClickedEventArgs : EventArgs {
        public Point Location { get; }
        public bool ControlPressed { get; }
        public bool ShiftPressed { get; }

        public PointClickedEventArgs(Point location, bool controlPressed, bool shiftPressed) {
            this.Location = location;
            this.ControlPressed = controlPressed;
            this.ShiftPressed = shiftPressed;
        }
    }
}
