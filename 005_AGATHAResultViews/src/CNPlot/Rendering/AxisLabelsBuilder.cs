/*
 * Positions the two axis titles from the scale bounds and their pre-formatted text. It yields the
 * horizontal title first, then the vertical one, as text render models.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering;

public class AxisLabelsBuilder
{
    private readonly Rect _hScaleBounds;
    private readonly Rect _vScaleBounds;
    private readonly FormattedText _hAxisLabel;
    private readonly FormattedText _vAxisLabel;

    public AxisLabelsBuilder(Rect hScaleBounds, Rect vScaleBounds, FormattedText hAxisLabel, FormattedText vAxisLabel)
    {
        _hScaleBounds = hScaleBounds;
        _vScaleBounds = vScaleBounds;
        _hAxisLabel = hAxisLabel;
        _vAxisLabel = vAxisLabel;
    }

    public IEnumerable<TextRenderModel> Build()
    {
        yield return BuildHAxisLabel();
        yield return BuildVAxisLabel();
    }

    private TextRenderModel BuildVAxisLabel()
    {
        var model = new TextRenderModel { Orientation = Orientation.Vertical };
        // The origin is the midpoint of the height plus half the label width. With Top 100, Height
        // 200 and a label 40 wide, that is 300 - 100 + 20 = 220.
        model.Origin = new Point(_vScaleBounds.Left, _vScaleBounds.Bottom - _vScaleBounds.Height / 2 + _vAxisLabel.Width / 2d);
        model.Text = _vAxisLabel;
        return model;
    }

    private TextRenderModel BuildHAxisLabel()
    {
        var model = new TextRenderModel { Orientation = Orientation.Horizontal };
        // The label is centred across the width and sits flush with the bottom. With Left 50,
        // Width 400, a label 60 wide and 14 high, and Bottom 500, the origin is (220, 486).
        model.Origin = new Point(_hScaleBounds.Left + _hScaleBounds.Width / 2 - _hAxisLabel.Width / 2d, _hScaleBounds.Bottom - _hAxisLabel.Height);
        model.Text = _hAxisLabel;
        return model;
    }
}
