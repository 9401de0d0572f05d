/*
 * Declares conversion of a string into WPF formatted text for drawing.
 */
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering
{
    public interface ITextFormatter
    {
        FormattedText Format(string text);
    }
}
