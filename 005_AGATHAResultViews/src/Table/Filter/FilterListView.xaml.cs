/*
 * Shows a filter's set of entries as editable text, one entry per line, and turns the edited text
 * back into the encoded string through Utils.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DataAccess;

namespace AGATHA_ResultViews.Table.Filter
{
    /// <summary>
    /// Interaction logic for FilterListView.xaml
    /// </summary>
    internal partial class FilterListView : UserControl, IFilterListView
    {
        public FilterListView(string zip64BaseFilterString)
        {
            InitializeComponent();
            this.FilterTextBox.Text = string.Join("\n", Utils.DecodeHashSet(zip64BaseFilterString, false));
        }

        public string GetZip64BaseFilterString()
        {
            var filterSet = new HashSet<string>();
            var txt = this.FilterTextBox.Text;

            if (!string.IsNullOrWhiteSpace(txt))
            {
                // Carriage returns are dropped so Windows line ends split on the newline alone.
                // Pieces are trimmed, blanks skipped and duplicates merged by the set, so "a;
                // b\r\nb,,c" yields a, b and c.
                txt = txt.Replace("\r", string.Empty);
                foreach (var o in txt.Split(new[] { ';', ',', '\n' }))
                {
                    var trimmed = o.Trim();
                    if (trimmed != string.Empty)
                        filterSet.Add(trimmed);
                }
            }

            return Utils.EncodeHashSet(filterSet);
        }
    }
}
