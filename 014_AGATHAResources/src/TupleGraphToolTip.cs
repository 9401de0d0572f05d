/*
 * Shows a ToolTip whose content is a two-column Grid of auto width. SetData rebuilds the grid on
 * each call, adding one auto-height row per pair with the name in column 0 and the value in column
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_Resources
{
    /// <summary>
    /// A tool tip that shows name/value pairs as a two-column table, the names in bold.
    /// </summary>
    public class TupleGraphToolTip : ToolTip
    {
        private readonly Grid _grid = new Grid();

        public TupleGraphToolTip()
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Content = _grid;
        }

        /// <summary>
        /// Replaces the rows; null leaves the tool tip empty.
        /// </summary>
        public void SetData(IList<Tuple<string, string>> data)
        {
            _grid.Children.Clear();
            // Clearing the row definitions as well as the children keeps the row count equal to
            // the new list, so five rows followed by two pairs leaves two rows.
            _grid.RowDefinitions.Clear();
            if (data == null) return;

            for (int i = 0; i < data.Count; i++)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var name = new TextBlock { Text = data[i].Item1, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 6, 0) };
                // No column is set for the name, so it stays in column 0, the default, and its
                // right margin of 6 keeps it apart from the value.
                Grid.SetRow(name, i);
                _grid.Children.Add(name);

                var value = new TextBlock { Text = data[i].Item2 };
                Grid.SetRow(value, i);
                Grid.SetColumn(value, 1);
                _grid.Children.Add(value);
            }
        }

        public void SetBackground(Brush brush)
        {
            Background = brush;
        }
    }
}
