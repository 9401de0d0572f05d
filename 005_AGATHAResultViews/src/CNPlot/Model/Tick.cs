namespace AGATHA_ResultViews.CNPlot.Model
{
    /// <summary>
    /// One tick of a scale: its distance from the start of the scale's values range, and its label.
    /// </summary>
    public struct Tick
    {
        public Tick(double value, string label)
        {
            Value = value;
            Label = label;
        }

        public double Value { get; }

        public string Label { get; }
    }
}
