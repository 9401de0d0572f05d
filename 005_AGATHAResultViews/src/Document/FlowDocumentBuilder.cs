using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AGATHA_ResultViews.Document
{
    /// <summary>
    /// A class to build fancy <see cref="System.Windows.Documents.FlowDocument"/>s without the tedium.
    /// </summary>
    public class FlowDocumentBuilder
    {
        private readonly FlowDocument _document;
        private readonly double _documentTitleSize;
        private readonly double _sectionTitleSize;
        private readonly FlowDocumentPartFactory _partFactory;

        /// <summary>
        /// Body text uses Times New Roman at 14; titles use the larger sizes set below.
        /// </summary>
        public FlowDocumentBuilder() : this(new FlowDocumentPartFactory(new FontFamily("Times New Roman"), 14))
        {

        }

        public FlowDocumentBuilder(FlowDocumentPartFactory partFactory)
        {
            _document = new FlowDocument();
            _documentTitleSize = 18;
            _sectionTitleSize = 16;
            _partFactory = partFactory;
        }

        /// <summary>
        /// Sets the FlowDocument background.
        /// </summary>
        public FlowDocumentBuilder SetBackground(Brush backgroundBrush)
        {
            _document.Background = backgroundBrush;
            return this;
        }

        /// <summary>
        /// Gets the final <see cref="FlowDocument"/> construct.
        /// </summary>
        public FlowDocument GetDocument()
        {
            return _document;
        }

        /// <summary>
        /// Adds a paragraph with bold and underline formatting, and nicely bigger font size. 
        /// </summary>
        /// <param name="titleText">Title content of the paragraph.</param>
        public Paragraph AddDocumentTitle(string titleText)
        {
            return AddParagraph(titleText, _documentTitleSize, true);
        }

        /// <summary>
        /// Adds a paragraph with bold and underline formatting, and nicely bigger font size. 
        /// </summary>
        public Paragraph AddSectionTitle(string titleText)
        {
            return AddParagraph(titleText, _sectionTitleSize, true);
        }

        /// <summary>
        /// Adds a table
        /// </summary>
        public TableBuilder AddTable()
        {
            var builder = new TableBuilder(_partFactory);
            // The table is added to the document now, so its position follows call order even
            // though it is filled through the returned builder afterwards.
            _document.Blocks.Add(builder.GetTable());
            return builder;
        }

        /// <summary>
        /// Adds a paragraph.
        /// </summary>
        /// <param name="stringContent">The string contents of the paragraph.</param>
        /// <param name="fontSize">The font size of the paragraph.</param>
        /// <param name="isTitle">If true, the paragraph will be bold and underlined.</param>
        public Paragraph AddParagraph(string stringContent, double fontSize, bool isTitle)
        {
            var p = _partFactory.CreateParagraph();
            p.FontSize = fontSize;
            if (isTitle)
            {
                p.FontWeight = FontWeights.Bold;
                p.TextDecorations = TextDecorations.Underline;
            }
            // A string here becomes a Run that takes the paragraph's font settings.
            p.Inlines.Add(stringContent);
            _document.Blocks.Add(p);
            return p;
        }

        /// <summary>
        /// Adds a UIElement to the <see cref="FlowDocument"/> inside a <see cref="BlockUIContainer"/>.
        /// </summary>
        public void AddUiElement(UIElement element)
        {
            _document.Blocks.Add(new BlockUIContainer(element));
        }

        /// <summary>
        /// Adds a bulleted list to the <see cref="FlowDocument"/>, with bold labels.
        /// </summary>
        public void AddBoldedList(IEnumerable<Tuple<string, string>> items)
        {
            AddListImpl(true, true, items);
        }

        /// <summary>
        /// Adds a bulleted list to the <see cref="FlowDocument"/>, with comments above the list items.
        /// </summary>
        public void AddListWithComments(IEnumerable<string> comments, IEnumerable<Tuple<string, string>> items)
        {
            AddListWithCommentsImpl(true, false, comments, items);
        }

        /// <summary>
        /// Adds a bulleted list to the <see cref="FlowDocument"/>.
        /// </summary>
        public void AddList(IEnumerable<Tuple<string, string>> items)
        {
            AddListImpl(true, false, items);
        }

        private void AddListImpl(bool bulleted, bool bolded, IEnumerable<Tuple<string, string>> items)
        {
            // An empty comment list gives a plain list of items only.
            AddListWithCommentsImpl(bulleted, bolded, Enumerable.Empty<string>(), items);
        }

        private void AddListWithCommentsImpl(bool bulleted, bool bolded, IEnumerable<string> comments, IEnumerable<Tuple<string, string>> items)
        {
            var list = new List
            {
                MarkerStyle = bulleted ? TextMarkerStyle.Disc : TextMarkerStyle.None
            };

            // Add each comment to the list
            foreach (string comment in comments)
            {
                var para = _partFactory.CreateParagraph(new Run(comment));
                if (bolded)
                {
                    // Comments use DemiBold so they stay lighter than the Bold item labels.
                    para.FontWeight = FontWeights.DemiBold;
                }
                list.ListItems.Add(new ListItem(para));
            }

            // Add each bullet point
            foreach (var pair in items)
            {
                var para = _partFactory.CreateParagraph();
                if (bolded)
                {
                    para.Inlines.Add(new Run(pair.Item1 + ": ") { FontWeight = FontWeights.Bold });
                    // A null value shows as empty. In the plain branch, string concatenation also
                    // turns null into an empty string.
                    para.Inlines.Add(pair.Item2 ?? string.Empty);
                }
                else
                {
                    para.Inlines.Add(pair.Item1 + ": " + pair.Item2);
                }
                list.ListItems.Add(new ListItem(para));
            }
            _document.Blocks.Add(list);
        }

        /// <summary>
        /// Adds a line, with a section break after it.
        /// </summary>
        public void AddSeparatorLine()
        {
            // A line with X2 = 1 and Stretch.Fill is scaled to the full width of the container.
            var element = new BlockUIContainer(new Line
            {
                Stroke = Brushes.Black,
                Stretch = Stretch.Fill,
                X2 = 1,
            });
            _document.Blocks.Add(element);
            // The empty Section after the line gives the break described in the summary.
            _document.Blocks.Add(new Section());
        }

        /// <summary>
        /// Adds an empty section to the flow document.
        /// </summary>
        public void AddEmptySection()
        {
            _document.Blocks.Add(new Section());
        }
    }
}
