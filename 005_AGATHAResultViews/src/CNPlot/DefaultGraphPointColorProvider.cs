/*
 * Fallback color provider that ignores the point data: every point is medium purple with a black
 * border.
 */
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot
{
    public class DefaultGraphPointColorProvider : IGraphPointColorProvider
    {
        public Color GetColor(object data)
        {
            return Colors.MediumPurple;
        }

        public Color GetBorderColor(object data)
        {
            return Colors.Black;
        }

    }
}
