/*
 * Wraps a WPF ToolTip around one TextBlock: Text reads and writes that block's text, and
 * SetBackground paints the tool tip itself.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_Resources
{
    /// <summary>
    /// A tool tip that shows one text.
    /// </summary>
    public class TextToolTip : ToolTip
    {
        private readonly TextBlock _textBlock = new TextBlock();

        public TextToolTip()
        {
            Content = _textBlock;
        }

        public string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }

        public void SetBackground(Brush brush)
        {
            Background = brush;
        }
    }
}
