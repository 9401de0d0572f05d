/*
 * Describes one mutation-call category: a name, the value it stands for, a colour as an integer,
 * and the radius used when its marker is drawn.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView.SomaticMutation
{
    public class MutCall
    {
        public string Name { get; }

        public float Value { get; }

        public int ColorInt { get; }

        public int Radius { get; }

        public MutCall(string name, float value, int colorInt, int radius)
        {
            Name = name;
            Value = value;
            ColorInt = colorInt;
            Radius = radius;
        }
    }
}
