/*
 * A user control whose content is a text block inside a vertical scroll viewer, built once in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_Resources
{
    /// <summary>
    /// Dialog content that shows a message; long messages wrap and scroll.
    /// </summary>
    public class MessageDialog : UserControl
    {
        public MessageDialog(string message)
        {
            // Without these caps the control would grow to fit the text, so it would neither wrap
            // nor scroll.
            MaxWidth = 600;
            MaxHeight = 500;
            Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(10)
                }
            };
        }
    }
}
