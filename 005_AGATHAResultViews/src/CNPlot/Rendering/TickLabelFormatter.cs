/*
 * Turns label strings into WPF FormattedText. It uses the current UI culture and its reading
 * direction, a typeface built from the font settings, and the size and brush from the tick label
 * settings. Subclasses can swap the font settings, size or colour through the virtual getters.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using AGATHA_ResultViews.CNPlot.Settings;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class TickLabelFormatter : ITextFormatter
{
    protected readonly ScaleSettings ScaleSettings;

    public TickLabelFormatter(ScaleSettings scaleSettings)
    {
        ScaleSettings = scaleSettings;
    }

    public FormattedText Format(string text)
    {
        // DPI is fixed at 96 on both axes, so PixelsPerDip is always 1.
        var dpiInfo = new DpiScale(96, 96);
        var cultureInfo = CultureInfo.CurrentUICulture;
        return new FormattedText(
            text,
            cultureInfo,
            GetFlowDirection(cultureInfo),
            CreateTypeface(),
            GetFontSize(),
            GetTextColor(),
            dpiInfo.PixelsPerDip);
    }

    private static FlowDirection GetFlowDirection(CultureInfo culture)
    {
        // Right-to-left cultures get right-to-left flow; all others get left-to-right.
        return culture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    }

    protected virtual Brush GetTextColor()
    {
        return ScaleSettings.LabelSettings.Foreground;
    }

    protected virtual double GetFontSize()
    {
        return ScaleSettings.LabelSettings.FontSettings.FontSize;
    }

    private Typeface CreateTypeface()
    {
        var settings = GetFontSettings();
        return new Typeface(settings.FontFamily, settings.FontStyle, settings.FontWeight, settings.FontStretch);
    }

    protected virtual FontSettings GetFontSettings()
    {
        return ScaleSettings.LabelSettings.FontSettings;
    }
}
