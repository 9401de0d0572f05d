/*
 * Holds a minimum width and height that are set together only through SetMinimalSize, which raises
 * Changed on every call, even when the values are unchanged.
 */
using System;

namespace AGATHA_ResultViews.CNPlot
{
    public class SizeConstraints
    {
        public double MinWidth { get; private set; }

        public double MinHeight { get; private set; }

        public event EventHandler Changed;

        public void SetMinimalSize(double minWidth, double minHeight)
        {
            MinWidth = minWidth;
            MinHeight = minHeight;
            OnChanged();
        }

        protected virtual void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
