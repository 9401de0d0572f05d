using System;
using System.Windows.Media;

namespace AGATHA_Resources.Helpers
{
    /// <summary>
    /// Colour helpers; kept apart from the other helpers because they use WPF types.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Darkens the colour by the given fraction (0.2 takes 20% off each channel); the alpha is
        /// kept.
        /// </summary>
        public static Color ShiftColor(this Color color, double fraction)
        {
            var factor = 1 - fraction;
            return Color.FromArgb(color.A, ToByte(color.R * factor), ToByte(color.G * factor), ToByte(color.B * factor));
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
