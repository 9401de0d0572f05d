using System;
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table.CNSummary
{
	/// <summary>
	/// Cell background of a pass/fail status column: green for "Pass", red for "Fail" (any case),
	/// the default background for anything else.
	/// </summary>
	public class PassFailHighlightConverter : CellBackgroundConverter.CellBackgroundConverter
	{
		private readonly IValueRetriever<string> _valueRetriever;

		public PassFailHighlightConverter(IValueRetriever<string> valueRetriever)
		{
			_valueRetriever = valueRetriever;
		}

		protected override Brush GetBrush(RowVM row)
		{
			if (!_valueRetriever.TryGetValue(row, out var value) || value == null)
			{
				return GetDefaultBackground();
			}

			if (value.Trim().Equals("Pass", StringComparison.OrdinalIgnoreCase))
			{
				return ColorToBrush(Colors.LightGreen);
			}

			if (value.Trim().Equals("Fail", StringComparison.OrdinalIgnoreCase))
			{
				return ColorToBrush(Colors.LightCoral);
			}

			return GetDefaultBackground();
		}
	}
}
