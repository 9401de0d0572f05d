/*
 * A mutable font description defaulting to normal Tahoma at size 12, from which a WPF Typeface can
 * be built.
 */
using System.Windows;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Settings;

public class FontSettings
{
    public FontFamily   FontFamily   { get; set; }
    public double       FontSize     { get; set; }
    public FontWeight   FontWeight   { get; set; }
    public FontStyle    FontStyle    { get; set; }
    public FontStretch  FontStretch  { get; set; }

    public FontSettings()
    {
        FontFamily = new FontFamily("Tahoma");
        FontSize = 12d;
        FontWeight = FontWeights.Normal;
        FontStyle = FontStyles.Normal;
        FontStretch = FontStretches.Normal;
    }

    public Typeface GetTypeface()
    {
        // A Typeface carries no size, so FontSize has to be passed separately when text is
        // formatted.
        return new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
    }
}
