using System.Windows;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Model
{
    /// <summary>
    /// What the scales of a plot are drawn from: the ticks of both axes, the viewport, the settings
    /// and the axis captions and title.
    /// </summary>
    public class ScaleModel
    {
        public ScaleModel(ITicksSource vTicks, ITicksSource hTicks, Rect viewport, ScaleSettings scaleSettings,
            string hAxisLabel, string vAxisLabel, string title)
        {
            VTicks = vTicks;
            HTicks = hTicks;
            Viewport = viewport;
            ScaleSettings = scaleSettings;
            HAxisLabel = hAxisLabel ?? string.Empty;
            VAxisLabel = vAxisLabel ?? string.Empty;
            Title = title ?? string.Empty;
        }

        public ITicksSource VTicks { get; }

        public ITicksSource HTicks { get; }

        public Rect Viewport { get; }

        public ScaleSettings ScaleSettings { get; }

        public string HAxisLabel { get; }

        public string VAxisLabel { get; }

        public string Title { get; }
    }
}
