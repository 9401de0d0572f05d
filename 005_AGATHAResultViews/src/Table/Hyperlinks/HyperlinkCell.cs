using System.Windows;

namespace AGATHA_ResultViews.Table.Hyperlinks
{
    /// <summary>
    /// The cell of a hyperlink column: its data context is the cell value, either a link or
    /// "text*|*link", shown as a hyperlink.
    /// </summary>
    public class HyperlinkCell : HyperlinkTextBlock
    {
        public HyperlinkCell()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var value = e.NewValue as string;
            // A value with its own text part leaves Text empty, so the text is taken from it.
            Text = value != null && !value.Contains("*|*") ? value : string.Empty;
            Hyperlink = value;
        }
    }
}
