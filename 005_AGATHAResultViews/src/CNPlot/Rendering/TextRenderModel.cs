/*
 * Text to draw, its orientation, and the point it is anchored at.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class TextRenderModel
{
    public Orientation   Orientation { get; set; }
    public FormattedText Text        { get; set; }
    public Point         Origin      { get; set; }
}
