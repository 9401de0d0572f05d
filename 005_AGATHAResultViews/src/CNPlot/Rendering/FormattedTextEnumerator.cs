/*
 * Converts a sequence of strings into formatted text, passing each string through the supplied
 * text formatter one at a time.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot.Rendering;

internal class FormattedTextEnumerator : ConvertEnumerator<string, FormattedText>
{
    private readonly ITextFormatter _textFormatter;

    public FormattedTextEnumerator(IEnumerable<string> textSource, ITextFormatter textFormatter) : base(textSource.GetEnumerator())
    {
        _textFormatter = textFormatter;
    }

    protected override FormattedText Convert(string current)
    {
        return _textFormatter.Format(current);
    }
}
