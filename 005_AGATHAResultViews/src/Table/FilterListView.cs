/*
 * Shows the filters decoded from the given string one per line in a text box, and encodes the
 * edited text back into a set when asked.
 */
using AGATHA_Library;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Interfaces;

namespace AGATHA_ResultViews.Table
{
	/// <summary>
	/// Interaction logic for FilterListView.xaml
	/// </summary>
	internal partial class FilterListView : IFilterListView
	{
		public FilterListView(string zip64BaseFilterString)
		{
			InitializeComponent();
			FilterTextBox.Text = string.Join("\n", Utils.DecodeHashSet(zip64BaseFilterString));
		}

		public string GetZip64BaseFilterString()
		{
			var filters = new HashSet<string>();
			string text = FilterTextBox.Text;
			if (!string.IsNullOrWhiteSpace(text))
			{
				// Dropping carriage returns first lets Windows line breaks split on the newline
				// alone.
				text = text.Replace("\r", string.Empty);
				foreach (var s in text.Split(new[] { ';', ',', '\n' }).Select(s => s.Trim()))
				{
					if (s != string.Empty) filters.Add(s);
				}
			}
			return Utils.EncodeHashSet(filters);
		}
	}
}
