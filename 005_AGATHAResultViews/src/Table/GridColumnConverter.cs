/*
 * Turns a sequence of ColumnVM objects and their TableVM, supplied together through a
 * multi-binding, into a new GridViewColumnCollection. Each grid column binds its width two-way to
 * its ColumnVM and draws cells from a generated template. Each Convert call unhooks the move
 * handler from the previously returned collection and hooks it to the new one, so only the latest
 * collection reports drag-reorders. When the user moves a column, the handler renumbers
 * ColumnOrderIndex across all of the table's columns to match. ConvertBack returns null, so
 * nothing flows back through this converter.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using AGATHA_ResultViews.Table.Column;
using System.Windows;
using System.Collections.Specialized;

namespace AGATHA_ResultViews.Table
{
    public class GridColumnConverter : IMultiValueConverter
    {
        /// <summary>
        /// Collection returned by the most recent Convert, kept so its CollectionChanged handler
        /// can be removed before the next one is attached.
        /// </summary>
        GridViewColumnCollection _lastColumns;
        /// <summary>
        /// Table from the most recent Convert, read later by the move handler; it stays null until
        /// Convert has succeeded once.
        /// </summary>
        TableVM _tableVM;
        private const string UserColors = "user_color";
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return null;
            if (values.Length != 2)
                return null;
            // values[0] must be the column sequence and values[1] the table, in that order; any
            // other shape yields null rather than an exception.
            if (!(values[0] is IEnumerable<ColumnVM>) || !(values[1] is TableVM))
                return null;
            var tableVM = values[1] as TableVM;
            var columns = values[0] as IEnumerable<ColumnVM>;
            GridViewColumnCollection gridColumns = new GridViewColumnCollection();
            _tableVM = tableVM;
            foreach (var column in columns)
            {
                GridViewColumn gridCol = new GridViewColumn();
                // The ColumnVM itself is the header, which is how the move handler maps a grid
                // column back to its view model.
                gridCol.Header = column;
                Binding widthBinding = new Binding("ColumnWidth");
                widthBinding.Source = column;
                // TwoWay so that resizing the grid column writes the new width back into
                // ColumnVM.ColumnWidth.
                widthBinding.Mode = BindingMode.TwoWay;
                BindingOperations.SetBinding(gridCol, GridViewColumn.WidthProperty, widthBinding);

                DataTemplate template = new DataTemplate();
                template.VisualTree = this.GetDefaultCellFactory(column, _tableVM);
                gridCol.CellTemplate = template;

                gridColumns.Add(gridCol);
            }
            if (_lastColumns != null)
            {
                _lastColumns.CollectionChanged -= this.Columns_CollectionChanged;
            }
            gridColumns.CollectionChanged += this.Columns_CollectionChanged;
            _lastColumns = gridColumns;
            return gridColumns;
        }
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only drag-reorders matter here; adds, removes and resets are ignored.
            if (e.Action != NotifyCollectionChangedAction.Move)
                return;
            var collection = sender as GridViewColumnCollection;

            if (collection != null && _tableVM != null)
            {
                // Headers are sorted by their not-yet-updated ColumnOrderIndex, so this array
                // matches the grid's order as it was before the move.
                var columns = collection.Where(c => c.Header != null && c.Header is ColumnVM)
                    .Select(c => c.Header as ColumnVM)
                    .OrderBy(c => c.ColumnOrderIndex).ToArray();
                // Proceeds only when every grid column has a ColumnVM header, so the event's
                // indices can index this array.
                if (columns.Length == collection.Count)
                {
                    // Example: dragging grid column 0 to position 2 makes oldItem the
                    // lowest-ordered visible column and newItem the one that was third.
                    var oldItem = columns[e.OldStartingIndex];
                    var newItem = columns[e.NewStartingIndex];
                    // The visible columns can be a subset of AllColumns, so the two positions are
                    // translated into indexes in the full ordered list.
                    var allcolumns = _tableVM.AllColumns.OrderBy(c => c.ColumnOrderIndex).ToList();

                    int oldCoreIndex = allcolumns.IndexOf(oldItem);
                    int newCoreIndex = allcolumns.IndexOf(newItem);
                    // IndexOf gives -1 for a column not in AllColumns, which skips the reorder.
                    if (oldCoreIndex >= 0 && newCoreIndex >= 0
                        && oldCoreIndex < allcolumns.Count && newCoreIndex < allcolumns.Count)
                    {
                        // Removing, then inserting at newCoreIndex, puts oldItem where newItem
                        // was; with order A,B,C,D and A moved to C's index 2, the list becomes
                        // B,C,A,D.
                        allcolumns.RemoveAt(oldCoreIndex);
                        allcolumns.Insert(newCoreIndex, oldItem);
                        // Renumbers from 0 so each column's ColumnOrderIndex equals its new list
                        // position, leaving no gaps or duplicates.
                        for (int i = 0; i < allcolumns.Count; i++)
                        {
                            allcolumns[i].ColumnOrderIndex = i;
                        }
                    }
                }
            }
        }
        private FrameworkElementFactory GetDefaultCellFactory(ColumnVM column, TableVM table)
        {
            // No path and OneTime, so the whole row object is handed once to a RowConverter built
            // from this column's string value retriever.
            Binding mainBinding = new Binding()
            {
                Mode = BindingMode.OneTime,
                Converter = new RowConverter<string>(column.GetStringValueRetriever(), null),
            };

            FrameworkElementFactory factory;
            // Hyperlink columns get a HyperlinkCell whose DataContext is the converted value;
            // every other type gets a CustomTextBlock showing it as text.
            if (column.ColumnType == ColumnType.Hyperlink)
            {
                factory = new FrameworkElementFactory(typeof(Hyperlinks.HyperlinkCell));
                factory.SetBinding(FrameworkElement.DataContextProperty, mainBinding);
            }
            else
            {
                factory = new FrameworkElementFactory(typeof(CustomTextBlock));
                if (column.IsNumericColumn)
                    factory.SetValue(CustomTextBlock.TextAlignmentProperty, TextAlignment.Right);
                factory.SetBinding(CustomTextBlock.TextProperty, mainBinding);
            }
            // Each cell element carries its ColumnVM in Tag.
            factory.SetValue(FrameworkElement.TagProperty, column);
            factory.SetValue(FrameworkElement.MarginProperty, new Thickness(-7, 0, -6, 0));

            // A null converter means the column gets no background binding at all.
            var bgConverter = table.GetCellBackgroundConverter(column);
            if (bgConverter != null)
            {
                Binding backgroundBinding = new Binding()
                {
                    Mode = BindingMode.OneTime,
                    Converter = bgConverter
                };
                factory.SetBinding(CustomTextBlock.BackgroundProperty, backgroundBinding);
                // For the user_color column the same converter result also sets the foreground, so
                // text and background use the same value.
                if (column.ColumnName.Equals(UserColors))
                {
                    factory.SetBinding(CustomTextBlock.ForegroundProperty, backgroundBinding);
                }
            }

            return factory;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
