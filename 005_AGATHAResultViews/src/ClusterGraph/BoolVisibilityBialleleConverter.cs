/*
 * Converts a bound genotype list into a WPF visibility: the element shows only when the list holds
 * more than one entry, and any value that is not a list collapses it; ConvertBack returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AGATHA_ResultViews.ClusterGraph
{
	public class BoolVisibilityBialleleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is IList genotypes)
			{
				return genotypes.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
			}

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
