/*
 * Carries a new height with an event; the private constructor makes callers supply the value.
 */
using System;

namespace AGATHA_ResultViews.CommonEventArgs
{
    public class HeightChangedEventArgs : EventArgs
    {
        private HeightChangedEventArgs() { }
        public HeightChangedEventArgs(double height) : this()
        {
            Height = height;
        }

        public double Height { get; }
    }
}
