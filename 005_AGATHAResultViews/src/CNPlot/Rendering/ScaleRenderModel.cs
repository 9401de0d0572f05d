/*
 * Scale output for one frame: the graph area plus the line and label sequences the renderer draws.
 */
using System.Collections.Generic;
using System.Windows;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class ScaleRenderModel
{
    public Rect                   GraphArea { get; set; }
    public IEnumerable<LineRenderModel> Lines { get; set; }
    public IEnumerable<TextRenderModel> Labels { get; set; }
}
