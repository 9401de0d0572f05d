/*
 * Renders a table cell as one lightweight element that paints its background, a one-pixel left
 * border and trimmed text straight into the drawing context in OnRender, instead of composing
 * child controls. Text, alignment and background are its own render-affecting dependency
 * properties. Foreground, font style and font weight are reused from TextElement. Subclasses can
 * replace only the text drawing by overriding DrawText.
 */
using AGATHA_Resources;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AGATHA_ResultViews.Table
{
    class CustomTextBlock : FrameworkElement
    {
        /// <summary>
        /// Shared by all cells; it is created and frozen once in the static constructor, so the
        /// same immutable pen draws every border line.
        /// </summary>
        protected static Pen _borderPen = null;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(CustomTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment), typeof(CustomTextBlock), new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Declared with new so that this element has its own background value for OnRender to
        /// paint; it defaults to transparent, so an unset cell still fills its rectangle.
        /// </summary>
        public static readonly new DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(CustomTextBlock), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Captured once when the type is initialized, so later culture changes are not seen by the
        /// formatted text.
        /// </summary>
        protected static readonly CultureInfo _culture = CultureInfo.CurrentUICulture;
        /// <summary>
        /// Default typeface that OnRender reuses when the cell's style and weight match it, which
        /// avoids building a new Typeface on every render.
        /// </summary>
        protected static Typeface _fontTypeface = TableConstants.CellTypeFace;

        public static readonly DependencyProperty ForegroundProperty;
        public static readonly DependencyProperty FontStyleProperty;
        public static readonly DependencyProperty FontWeightProperty;

        static CustomTextBlock()
        {
            // AddOwner returns the same property identifiers as TextElement, so values set through
            // TextElement's attached properties are read by this element too.
            ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(CustomTextBlock));
            FontStyleProperty = TextElement.FontStyleProperty.AddOwner(typeof(CustomTextBlock));
            FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(CustomTextBlock));

            _borderPen = new Pen(TableConstants.CellBorderBrush, 1);
            // Freezing makes the pen immutable, so the one static instance can be shared by every
            // cell.
            _borderPen.Freeze();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var renderSize = RenderSize;
            // Usable text width is the render width minus both cell margins, rounded to whole
            // pixels; for example, a 100-wide cell with margins of 4 and 4 gives 92. A zero or
            // negative width, or a zero height, skips drawing entirely, including the background.
            var w = Math.Round(renderSize.Width - TableConstants.CellLeftMargin - TableConstants.CellRightMargin);
            var h = renderSize.Height;
            if (h <= 0 || w <= 0)
                return;

            drawingContext.DrawRectangle(Background, null, new Rect(renderSize));
            // The half-pixel offset centres the one-pixel pen on a pixel column so the left border
            // draws as a sharp line; a height of 20.3 gives a line from y 0.5 to 20.5.
            drawingContext.DrawLine(_borderPen, new Point(0.5, 0.5), new Point(0.5, Math.Round(h) + 0.5));

            var text = Text;
            // Null or empty text still leaves the background and border drawn.
            if (string.IsNullOrEmpty(text) || w <= 0)
                return;

            Typeface typeface;
            var fontStyle = FontStyle;
            var fontWeight = FontWeight;
            // A new typeface is built from the cell font family and stretch only when the style or
            // weight differs from the shared one.
            if (_fontTypeface.Style == fontStyle && _fontTypeface.Weight == fontWeight)
            {
                typeface = _fontTypeface;
            }
            else
            {
                typeface = new Typeface(TableConstants.CellFontFamily, fontStyle, fontWeight, TableConstants.CellFontStretch);
            }

            DrawText(text, typeface, w, h, drawingContext);
        }

        /// <summary>
        /// Lays the text out within w by h at the cell font size and draws it at the left margin on
        /// the top edge; CharacterEllipsis cuts text that overflows w and ends it with an ellipsis.
        /// Pixels per DIP come from this element, so Display formatting matches the screen scale.
        /// </summary>
        protected virtual void DrawText(string text, Typeface typeface, double w, double h, DrawingContext drawingContext)
        {
            FormattedText fText = new FormattedText(text, _culture, FlowDirection.LeftToRight, typeface, TableConstants.CellFontSize, Foreground, null, TextFormattingMode.Display, ResourcesUtils.GetPixelsPerDip(this))
            { Trimming = TextTrimming.CharacterEllipsis, MaxTextWidth = w, MaxTextHeight = h, TextAlignment = TextAlignment };
            drawingContext.DrawText(fText, new Point(TableConstants.CellLeftMargin, 0));
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            // Marking the event handled stops an empty tooltip from opening over a cell with blank
            // text.
            if (string.IsNullOrWhiteSpace(Text))
            {
                e.Handled = true;
            }
        }

        // ===== Redefine Common Properties =====

        public new Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Attached-style setter for the shared foreground property; a null element throws
        /// ArgumentNullException before any value is set.
        /// </summary>
        public static new void SetForeground(DependencyObject element, Brush value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(ForegroundProperty, value);
        }

        public static new Brush GetForeground(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (Brush)element.GetValue(ForegroundProperty);
        }

        /// <summary>
        /// Hides the inherited FontStyle so reads and writes go through the property added in the
        /// static constructor; OnRender compares this value with the shared typeface.
        /// </summary>
        public new FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public static new void SetFontStyle(DependencyObject element, FontStyle value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(FontStyleProperty, value);
        }

        public static new FontStyle GetFontStyle(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (FontStyle)element.GetValue(FontStyleProperty);
        }

        /// <summary>
        /// Hides the inherited FontWeight in the same way; OnRender compares it with the shared
        /// typeface's weight.
        /// </summary>
        public new FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public static new void SetFontWeight(DependencyObject element, FontWeight value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(FontWeightProperty, value);
        }

        public static new FontWeight GetFontWeight(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (FontWeight)element.GetValue(FontWeightProperty);
        }
    }
}
