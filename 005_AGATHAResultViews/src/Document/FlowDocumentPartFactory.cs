/*
 * Creates WPF paragraphs that all take the font family and size given to the constructor, either
 * empty or holding one inline, so every block made through one factory shares a typeface.
 */
using System.Windows.Documents;
using System.Windows.Media;

namespace AGATHA_ResultViews.Document
{
    /// <summary>
    /// Creates styled FlowDocument <see cref="System.Windows.Documents.Block"/>s and <see cref="Inline"/>s.
    /// </summary>
    public class FlowDocumentPartFactory
    {
        private readonly double _fontSize;
        private readonly FontFamily _fontFamily;

        public FlowDocumentPartFactory(FontFamily fontFamily, double fontSize)
        {
            _fontSize = fontSize;
            _fontFamily = fontFamily;
        }

        public Paragraph CreateParagraph()
        {
            return new Paragraph()
            {
                FontSize = _fontSize,
                FontFamily = _fontFamily
            };
        }

        /// <summary>
        /// Starts from the parameterless overload so the added content picks up the factory's font
        /// settings.
        /// </summary>
        public Paragraph CreateParagraph(Inline content)
        {
            var p = CreateParagraph();
            p.Inlines.Add(content);
            return p;
        }
    }
}
