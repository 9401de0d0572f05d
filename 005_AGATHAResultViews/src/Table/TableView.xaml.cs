/*
 * Hosts a table of rows with selection, keyboard navigation, context-menu actions, column sorting
 * and a header row that scrolls sideways with the table body. The view reads its TableVM from
 * DataContext on every call and sends selection, copying, searching and scrolling to that model.
 * When the model asks to scroll to a row, the view brings that row's index into view through the
 * table's virtualizing panel. Several bool fields guard against re-entry: one for selection
 * changes, one for searching and one for scroll syncing. TableSorter builds a row comparer from a
 * column's value type and sort direction.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Interaction logic for TableView.xaml
    /// </summary>
    public partial class TableView : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so ToolbarContent is null until set; it accepts any object.
        /// </summary>
        public static readonly DependencyProperty ToolbarContentProperty = DependencyProperty.Register("ToolbarContent", typeof(object), typeof(TableView));
        public object ToolbarContent
        {
            get { return GetValue(ToolbarContentProperty); }
            set { SetValue(ToolbarContentProperty, value); }
        }

        /// <summary>
        /// Set while this view changes the selection itself; OnScrollToRow and the click handlers
        /// return early while it is true, so a scroll request or click that arrives during that
        /// change is skipped.
        /// </summary>
        bool _ignoreTableEvent = false;
        /// <summary>
        /// True only while a search command runs, so another Enter press arriving during the search
        /// does not start a second search.
        /// </summary>
        bool _isSearching = false;
        /// <summary>
        /// True while SyncScrollViewers moves the two viewers, so a ScrollChanged raised by that
        /// move does not start another sync.
        /// </summary>
        bool _syncingScrollViewers = false;

        /// <summary>
        /// Filled in by Table_ScrollViewer_Loaded; scrolling to a row and jumping between
        /// highlighted rows do nothing while it is still null.
        /// </summary>
        ScrollViewer _tableScrollViewer;

        public TableView()
        {
            InitializeComponent();

            // add a loaded event handler to set the selected row
            this.Loaded += TableView_Loaded;
        }

        /// <summary>
        /// Scrolls to the selected row
        /// </summary>
        private void TableView_Loaded(object sender, RoutedEventArgs e)
        {
            TableVM vm;
            vm = DataContext as TableVM;
            if (vm != null)
            {
                var row = vm.Collection.SelectedRows.FirstOrDefault();
                if (row != null)
                {
                    // The scroll is queued at ContextIdle priority, so it runs after the pending
                    // layout and render work has been dispatched, when the row's index can be
                    // brought into view.
                    Dispatcher.BeginInvoke(new Action(() => this.OnScrollToRow(this, new DatabindableEventArgs(row))), DispatcherPriority.ContextIdle);
                }
            }
        }

        #region -- Event Handlers --

        /// <summary>
        /// Follows the scroll requests of the table shown.
        /// </summary>
        private void TableView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old model stops a model that no longer belongs to this view
            // from scrolling it.
            if (e.OldValue is TableVM oldTable) oldTable.ScrollToRowRequested -= OnScrollToRow;
            if (e.NewValue is TableVM newTable) newTable.ScrollToRowRequested += OnScrollToRow;
        }

        /// <summary>
        /// Ignores requests made during a selection change, before the table's scroll viewer has
        /// loaded, or whose content is not a RowVM.
        /// </summary>
        public void OnScrollToRow(object sender, DatabindableEventArgs e)
        {
            TableVM vm = DataContext as TableVM;
            if (_ignoreTableEvent == true || _tableScrollViewer == null || vm == null || e.Content == null || !(e.Content is RowVM))
            {
                return;
            }

            // Uses the position in the table's item view rather than in the model collection,
            // because the panel scrolls by item index.
            int index = _table.Items.IndexOf(e.Content);
            if (index >= 0)
            {
                // With virtualization, a row far off screen may have no container yet, so the
                // panel is asked to bring the index into view instead of the row element.
                VirtualizingStackPanel stackPanel = GetDescendantByType(_tableScrollViewer, typeof(VirtualizingStackPanel)) as VirtualizingStackPanel;
                if (stackPanel != null)
                {
                    stackPanel.BringIndexIntoViewPublic(index);
                }
            }
        }

        /// <summary>
        /// Ctrl shortcuts copy, select all or focus the search box; unmodified arrow keys move the
        /// selection or scroll, and Page Up, Page Down, Left and Right scroll the table's viewer.
        /// </summary>
        public void Key_Pressed(object sender, KeyEventArgs e)
        {
            TableVM vm = this.DataContext as TableVM;

            if (_table == null)
            {
                return;
            }

            // The viewer is looked up inside _table on each key press, not taken from
            // _tableScrollViewer, so arrow and paging keys still work if that field has not been
            // set.
            ScrollViewer scrollViewer = GetDescendantByType(_table, typeof(ScrollViewer)) as ScrollViewer;
            if (vm == null || scrollViewer == null)
            {
                return;
            }

            // Compared for equality, so Ctrl+Shift+C or any other extra modifier matches none of
            // these shortcuts.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.C)
                {
                    OnCopy();
                    _table.Focus();
                    e.Handled = true;
                }
                else if (e.Key == Key.A)
                {
                    OnSelectAll();
                    _table.Focus();
                    e.Handled = true;
                }
                else if (e.Key == Key.F)
                {
                    _searchKeywordTextBox.Focus();
                    e.Handled = true;
                }
            }
            else
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    bool searchUp = e.Key == Key.Up;
                    if (vm.Collection.SelectedRows.Count > 0)
                    {
                        // Moving up starts from the first selected row and moving down from the
                        // last, so with rows 3 to 5 selected, Up selects only row 2 and Down
                        // selects only row 6.
                        var row = this.GetNextRow(searchUp ? vm.Collection.SelectedRows.FirstOrDefault() : vm.Collection.SelectedRows.LastOrDefault(), searchUp);
                        if (row != null)
                        {
                            vm.Collection.SetSelection(row);
                            vm.ScrollToRow(row);
                        }
                        else
                        {
                            // GetNextRow returns null at the first or last row, or when the row is
                            // not in the collection, so the view scrolls one line instead.
                            if (searchUp) scrollViewer.LineUp();
                            else scrollViewer.LineDown();
                        }
                    }
                    else
                    {
                        if (searchUp) scrollViewer.LineUp();
                        else scrollViewer.LineDown();
                    }

                    e.Handled = true;
                }
                else if (e.Key == Key.Prior)
                {
                    // Prior and Next are the Page Up and Page Down keys.
                    scrollViewer.PageUp();
                    e.Handled = true;
                }
                else if (e.Key == Key.Next)
                {
                    scrollViewer.PageDown();
                    e.Handled = true;
                }
                else if (e.Key == Key.Left)
                {
                    scrollViewer.LineLeft();
                    e.Handled = true;
                }
                else if (e.Key == Key.Right)
                {
                    scrollViewer.LineRight();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns the neighbour above or below in the model collection, or null when the row is
        /// missing or already at that end; with 10 rows, index 9 going down gives null.
        /// </summary>
        private RowVM GetNextRow(RowVM row, bool searchUp)
        {
            TableVM vm = this.DataContext as TableVM;
            if (vm == null || row == null)
            {
                return null;
            }
            int index = vm.Collection.IndexOf(row);
            if (index < 0)
            {
                return null;
            }

            if (searchUp)
            {
                if (index > 0)
                {
                    return vm.Collection[index - 1];
                }
            }
            else
            {
                if (index < vm.Collection.Count - 1)
                {
                    return vm.Collection[index + 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Passes the whole collection to SetSelection, with the guard flag set so that no scroll
        /// request is handled while every row is selected.
        /// </summary>
        private void OnSelectAll()
        {
            TableVM vm = DataContext as TableVM;
            if (vm == null)
            {
                return;
            }

            _ignoreTableEvent = true;
            vm.Collection.SetSelection(vm.Collection);
            _ignoreTableEvent = false;
        }

        /// <summary>
        /// Copying is left to the model; the false argument is passed through to CopySelection as
        /// it stands.
        /// </summary>
        private void OnCopy()
        {
            TableVM vm = this.DataContext as TableVM;
            if (vm == null)
            {
                return;
            }

            vm.CopySelection(false);
        }

        /// <summary>
        /// Sent by each row element; the row comes from the element's DataContext, and the table
        /// always takes focus afterwards so that key handling goes on working.
        /// </summary>
        private void Row_LeftMouseClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (_table == null)
            {
                return;
            }

            RowVM row = element.DataContext as RowVM;
            if (row != null)
            {
                // Any click count above one, such as the second click of a double click, is
                // treated as a double click.
                if (e.ClickCount > 1)
                {
                    OnRow_LeftDoubleClick(row);
                }
                else
                {
                    OnRow_LeftClick(row);
                }
            }

            _table.Focus();
            e.Handled = true;
        }
        /// <summary>
        /// Right clicks only change the selection; the menu itself is handled by the context-menu
        /// handlers below.
        /// </summary>
        private void Row_RightMouseClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (_table == null)
            {
                return;
            }

            RowVM row = element.DataContext as RowVM;
            if (row != null)
            {
                OnRow_RightClick(row);
            }

            _table.Focus();
            e.Handled = true;
        }

        private void OnRow_RightClick(RowVM row)
        {
            TableVM vm = DataContext as TableVM;
            if (_ignoreTableEvent == true || vm == null)
            {
                return;
            }

            _ignoreTableEvent = true;

            // A right click on a row that is already selected keeps the whole current selection,
            // so menu actions apply to all selected rows.
            if (!row.IsSelected)
            {
                vm.Collection.SetSelection(row);
            }

            _ignoreTableEvent = false;
        }
        /// <summary>
        /// Selection rules for a left click: Shift selects a range from the focused row, Ctrl
        /// toggles one row, and a plain click selects only the clicked row.
        /// </summary>
        private void OnRow_LeftClick(RowVM row)
        {
            TableVM vm = DataContext as TableVM;
            if (_ignoreTableEvent == true || vm == null)
            {
                return;
            }

            _ignoreTableEvent = true;

            // When no row has focus yet, the first selected row becomes the anchor for a Shift
            // range.
            if (vm.Collection.FocusedRow == null)
            {
                vm.Collection.FocusedRow = vm.Collection.SelectedRows.FirstOrDefault();
            }

            // A Shift range needs an existing selection; with none, the click falls through to the
            // single-row branch.
            if (Keyboard.Modifiers == ModifierKeys.Shift && vm.Collection.SelectedRows.Count > 0)
            {
                int from = vm.Collection.IndexOf(vm.Collection.FocusedRow);
                int to = vm.Collection.IndexOf(row);
                // If either end is not in the collection, the flag is cleared before returning so
                // that later events are not blocked.
                if (from == -1 || to == -1)
                {
                    _ignoreTableEvent = false;
                    return;
                }
                // Ordering the ends lets one loop handle both directions: focused row 5 and
                // clicked row 2 become 2 to 5, selecting rows 2, 3, 4 and 5.
                if (to < from)
                {
                    // swap
                    int temp = from;
                    from = to;
                    to = temp;
                }

                List<RowVM> items = new List<RowVM>();
                for (int i = from; i <= to; i++)
                {
                    // The indices come from the model collection but the rows are read from the
                    // table's item view, so both are expected to list rows in the same order.
                    items.Add(_table.Items.GetItemAt(i) as RowVM);
                }

                vm.Collection.SetSelection(items);
            }
            else
            {
                // Ctrl and plain clicks move the range anchor to the clicked row; Shift clicks
                // keep the old anchor.
                vm.Collection.FocusedRow = row;

                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (row.IsSelected)
                    {
                        vm.Collection.Unselect(row);
                    }
                    else
                    {
                        // Rebuilds the selection as the current rows plus this one, because adding
                        // is done through SetSelection.
                        vm.Collection.SetSelection(vm.Collection.SelectedRows.Concat(new RowVM[] { row }).ToArray());
                    }
                }
                else
                {
                    vm.Collection.SetSelection(row);
                }
            }

            _ignoreTableEvent = false;
        }

        /// <summary>
        /// A double click selects only that row.
        /// </summary>
        private void OnRow_LeftDoubleClick(RowVM row)
        {
            if (_ignoreTableEvent == true)
            {
                return;
            }

            _ignoreTableEvent = true;

            TableVM vm = DataContext as TableVM;
            if (vm != null)
            {
                vm.Collection.SetSelection(row);
            }

            _ignoreTableEvent = false;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element whose runtime type
        /// is exactly the requested type; subclasses do not match.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            // Applying the template creates the visual children of a control that has not been
            // templated yet, so the search can go beneath it.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            // Stops at the first child subtree that holds a match; null comes back if no element
            // in the tree has that type.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }
            return foundElement;
        }

        #endregion

        /// <summary>
        /// Enter with non-blank text runs the model's forward search with the box's text and marks
        /// the key handled.
        /// </summary>
        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && sender != null && sender is TextBox && _isSearching == false)
            {
                TextBox tb = sender as TextBox;
                TableVM vm = DataContext as TableVM;
                if (!string.IsNullOrWhiteSpace(tb.Text) && vm != null)
                {
                    e.Handled = true;

                    _isSearching = true;
                    vm.SearchForwardCommand.Execute(tb.Text);
                    _isSearching = false;
                }
            }
        }

        #region -- Scroll Syncing --

        /// <summary>
        /// Only horizontal movement of the header row is copied to the table; vertical changes are
        /// ignored.
        /// </summary>
        private void _columnHeadersScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalChange != 0)
            {
                SyncScrollViewers(e.HorizontalOffset);
            }
        }

        private void Table_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The second test is true when the extent width before this change was zero, for
            // example 0 to 800 gives 800 minus 800 equals 0, so the headers take the table's
            // offset on its first layout.
            if (e.HorizontalChange != 0 || e.ExtentWidth - e.ExtentWidthChange == 0)
            {
                SyncScrollViewers(e.HorizontalOffset);
            }
        }


        /// <summary>
        /// Puts both viewers at the same horizontal offset; the flag and the equality checks keep
        /// each viewer's ScrollChanged from feeding back into the other.
        /// </summary>
        private void SyncScrollViewers(double horizontalOffset)
        {
            if (_syncingScrollViewers == true)
            {
                return;
            }

            _syncingScrollViewers = true;

            if (_tableScrollViewer != null && _tableScrollViewer.HorizontalOffset != horizontalOffset)
            {
                _tableScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
            }

            if (_columnHeadersScrollViewer != null && _columnHeadersScrollViewer.HorizontalOffset != horizontalOffset)
            {
                _columnHeadersScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
            }

            _syncingScrollViewers = false;
        }

        /// <summary>
        /// This viewer is the one used for row scrolling and highlight jumps, so those features
        /// work only after it has loaded.
        /// </summary>
        private void Table_ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            this._tableScrollViewer = sender as ScrollViewer;
        }

        #endregion

        #region -- Context Menus --

        /// <summary>
        /// Kept across menu clicks and filled only while empty; it is cleared after a row action
        /// runs, so a sub-action chosen earlier goes with the next action that runs.
        /// </summary>
        private TableRowSubAction RowSubAction { get; set; }

        // When a context menu is opened which corresponds to a column, we want to set the selected column so that
        // when the has a "Copy Column" option we "know" which column to copy.
        ColumnVM _lastContextMenuColumn = null;

        // Similarly, when a context menu is opened corresponding to a hyperlink, we want to set the selected hyperlink text so
        // that "Copy Selected Cell(s)" copies this hyperlink text to keep the experience as similar to pre-7.0 as possible.
        string _lastContextMenuHyperlinkText = null;
        /// <summary>
        /// The clicked menu item carries the row in its Tag and the action in its DataContext; the
        /// copy-cells action is handled here, and every other action goes to the model.
        /// </summary>
        private void RowContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            TableVM vm = this.DataContext as TableVM;
            if (item == null || vm == null)
            {
                return;
            }

            RowVM row = item.Tag as RowVM;
            if (this.RowSubAction == null)
                this.RowSubAction = item.DataContext as TableRowSubAction;
            TableRowAction action = item.DataContext as TableRowAction;

            if (row == null || action == null)
            {
                return;
            }
            // Which copy happens depends on what Row_ContextMenuOpening recorded; if it recorded
            // neither a hyperlink nor a column, this action copies nothing.
            if (action.ActionString == "Copy Selected Cell(s)")
            {
                // If the hyperlink text is set, copy that to the clipboard
                if (_lastContextMenuHyperlinkText != null)
                {
                    // Row_ContextMenuOpening records hyperlink text only when no column was found,
                    // so at most one of these two copies runs.
                    Clipboard.SetDataObject(string.IsNullOrEmpty(_lastContextMenuHyperlinkText) ? "" : _lastContextMenuHyperlinkText);
                }
                if (this._lastContextMenuColumn != null)
                {
                    // Copies the column under the cursor when the menu opened, passing true to
                    // CopyColumn.
                    vm.CopyColumn(_lastContextMenuColumn, true);
                }
            }
            else
            {
                vm.ExecuteTableRowAction(row, action, this.RowSubAction);
                this.RowSubAction = null;
            }
        }

        /// <summary>
        /// Walks up the visual parents, starting from the child's parent, and returns the nearest
        /// ancestor that is a T or a subclass of T, or null at the root.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }
        /// <summary>
        /// Clearing both fields when the menu closes stops a later menu from acting on a cell it
        /// was not opened on.
        /// </summary>
        private void Row_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            this._lastContextMenuColumn = null;
            this._lastContextMenuHyperlinkText = null;
        }
        /// <summary>
        /// Records what lies under the cursor: the column from a Tag that holds a ColumnVM, or else
        /// the text of a Run inside a Hyperlink.
        /// </summary>
        private void Row_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cleanup previous state, if any
            _lastContextMenuHyperlinkText = null;
            _lastContextMenuColumn = null;

            // Set the last selected cell valaue (if any)
            var frameworkElement = e.OriginalSource as FrameworkElement;
            // Only the element that raised the event is checked; parent elements are not searched
            // for a column Tag.
            if (frameworkElement != null && frameworkElement.Tag != null && frameworkElement.Tag is ColumnVM)
            {
                this._lastContextMenuColumn = frameworkElement.Tag as ColumnVM;

            }
            // Ok, if the column tag is null, then this is either a right-mouse click on a normal non-column data value, or
            // it could be a right-click on a hyperlink, since we wrap the Run/Hyperlink Text intside a FrameworkElement with a Tag
            // set to the column that the value resides in
            if (this._lastContextMenuColumn == null)
            {
                // Is this a hyperlink text right-click?
                if ((e.OriginalSource as Run)?.Parent is Hyperlink)
                {
                    // The text is taken from this one Run, so a hyperlink made of several Runs
                    // gives only the part that was clicked.
                    this._lastContextMenuHyperlinkText = (e.OriginalSource as Run).Text;
                }
            }
        }

        private void Row_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            TableVM vm = this.DataContext as TableVM;
            if (menu != null)
            {
             
            }
        }
        #endregion

        #region -- Sorting --

        /// <summary>
        /// The column's view model is taken from the header's Column.Header; a header without a
        /// ColumnVM is ignored.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = sender as GridViewColumnHeader;
            if (header == null || header.Column == null)
            {
                return;
            }

            ColumnVM vm = header.Column.Header as ColumnVM;
            if (vm == null)
            {
                return;
            }

            // Clicks cycle None, Ascending, Descending, Ascending, so once sorted a column never
            // goes back to None from a header click.
            if (vm.SortDirection == ColumnSortDirection.None)
            {
                vm.SortDirection = ColumnSortDirection.Ascending;
            }
            else if (vm.SortDirection == ColumnSortDirection.Ascending)
            {
                vm.SortDirection = ColumnSortDirection.Descending;
            }
            else if (vm.SortDirection == ColumnSortDirection.Descending)
            {
                vm.SortDirection = ColumnSortDirection.Ascending;
            }

            e.Handled = true;
        }

        #endregion

        #region -- Filtering --

        /// <summary>
        /// Shows only setting entries whose IsDefault is false; default entries and items of any
        /// other type are hidden.
        /// </summary>
        private void CustomViewSettings_Filter(object sender, FilterEventArgs e)
        {
            var vm = e.Item as TableViewSettingVM;
            if (vm != null && !vm.IsDefault)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        #endregion

        #region -- Scroll Button Events --
        /// <summary>
        /// Sent by the scroll buttons; the previous and next buttons differ only in the direction
        /// passed to ScrollToNextSelectedRow.
        /// </summary>
        private void ScrollToPrevHighlightedRow(object sender, EventArgs e)
        {
            ScrollToNextSelectedRow(true);
        }

        private void ScrollToNextHighlightedRow(object sender, EventArgs e)
        {
            ScrollToNextSelectedRow(false);
        }

        /// <summary>
        /// Jumps to the nearest selected row outside the visible range in the given direction, or
        /// to the top or bottom of the table when none is found.
        /// </summary>
        private void ScrollToNextSelectedRow(bool up)
        {
            TableVM vm = DataContext as TableVM;
            if (vm == null || _tableScrollViewer == null)
            {
                return;
            }

            RowVM row = null;
            if (vm.Collection.Count > 0 && vm.Collection.SelectedRows.Count > 0)
            {
                // find the next row
                int firstVisibleRow = (int)_tableScrollViewer.VerticalOffset;
                // Treats the vertical offset and viewport height as row counts: an offset of 40
                // with a height of 20 gives rows 40 to 60.
                int lastVisibleRow = firstVisibleRow + (int)_tableScrollViewer.ViewportHeight;

                if (up)
                {
                    // Searches from the row just above the first visible one toward row 0.
                    for (int i = firstVisibleRow - 1; i >= 0; i--)
                    {
                        RowVM temp = vm.Collection[i];
                        if (temp.IsSelected)
                        {
                            row = temp;
                            break;
                        }
                    }
                }
                else
                {
                    // Searches from lastVisibleRow plus one to the end of the collection.
                    for (int i = lastVisibleRow + 1; i < vm.Collection.Count; i++)
                    {
                        RowVM temp = vm.Collection[i];
                        if (temp.IsSelected)
                        {
                            row = temp;
                            break;
                        }
                    }
                }
            }

            // With nothing selected, or no selected row beyond the view, the table scrolls all the
            // way in that direction.
            if (row == null)
            {
                if (up)
                {
                    _tableScrollViewer.ScrollToTop();
                }
                else
                {
                    _tableScrollViewer.ScrollToBottom();
                }
            }
            else
            {
                vm.ScrollToRow(row);
            }
        }
        #endregion
    }

    /// <summary>
    /// Shared sizes, margins and font settings for table cells and column headers.
    /// </summary>
    public static class TableConstants
    {
        public const double CellFontSize = 12;
        public const double ColumnHeaderHeight = 60;
        public const double ColumnHeaderVerticalHeight = 120;
        public const int ColumnHeaderMaxLineCount = 4;
        public const double CellLeftMargin = 3;
        public const double CellRightMargin = 3;
        /// <summary>
        /// Static fields rather than constants, because brushes, fonts and weights cannot be
        /// declared const.
        /// </summary>
        public static Brush CellBorderBrush = Brushes.Gray;
        public static FontFamily CellFontFamily = new FontFamily("Segoe UI");
        public static FontWeight CellFontWeight = FontWeights.Normal;
        public static FontStretch CellFontStretch = FontStretches.Normal;
        /// <summary>
        /// Static initializers run in the order they are written, so the font family, weight and
        /// stretch above must stay declared before this typeface that uses them.
        /// </summary>
        public static Typeface CellTypeFace = new Typeface(CellFontFamily, FontStyles.Normal, CellFontWeight, CellFontStretch);
    }

    /// <summary>
    /// Row comparer chosen once, in the constructor, from the column's value type and sort
    /// direction; Compare only calls the chosen comparer.
    /// </summary>
    public class TableSorter : IComparer<RowVM>
    {
        IComparer<RowVM> _comparer;

        public TableSorter(ColumnVM vm, ColumnSortDirection direction)
        {
            // ASC is 1 and DESC is -1 here; this pair goes to the inner sorter, and the float and
            // string value comparers also get it.
            if (direction == ColumnSortDirection.Ascending)
            {
                int ASC = 1;
                int DESC = -1;
                switch (vm.ValueType)
                {
                    case SupportedColumnValueType.Float:
                        _comparer = new InternalSorter_ASC<float>(vm.GetFloatValueRetriever(), new FloatComparer(ASC, DESC), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Double:
                        _comparer = new InternalSorter_ASC<double>(vm.GetDoubleValueRetriever(), new DoubleComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.String:
                        _comparer = new InternalSorter_ASC<string>(vm.GetStringValueRetriever(), new AGATHA_Library.AlphaNumericComparer(ASC, DESC), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Bool:
                        _comparer = new InternalSorter_ASC<bool>(vm.GetBoolValueRetriever(), new BoolComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Int:
                        _comparer = new InternalSorter_ASC<int>(vm.GetIntValueRetriever(), new IntComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Long:
                        _comparer = new InternalSorter_ASC<long>(vm.GetLongValueRetriever(), new LongComparer(), ASC, DESC);
                        break;
                    default:
                        // Only float, double, string, bool, int and long columns can be sorted;
                        // any other value type throws here.
                        throw new Exception("Unsupported type for custom sorting: " + vm.ValueType.ToString());
                }
            }
            else if (direction == ColumnSortDirection.Descending)
            {
                // The same pair with the signs swapped, -1 and 1, for descending order.
                int ASC = -1;
                int DESC = 1;
                switch (vm.ValueType)
                {
                    case SupportedColumnValueType.Float:
                        _comparer = new InternalSorter_DESC<float>(vm.GetFloatValueRetriever(), new FloatComparer(ASC, DESC), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Double:
                        _comparer = new InternalSorter_DESC<double>(vm.GetDoubleValueRetriever(), new DoubleComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.String:
                        _comparer = new InternalSorter_DESC<string>(vm.GetStringValueRetriever(), new AGATHA_Library.AlphaNumericComparer(ASC, DESC), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Bool:
                        _comparer = new InternalSorter_DESC<bool>(vm.GetBoolValueRetriever(), new BoolComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Int:
                        _comparer = new InternalSorter_DESC<int>(vm.GetIntValueRetriever(), new IntComparer(), ASC, DESC);
                        break;
                    case SupportedColumnValueType.Long:
                        _comparer = new InternalSorter_DESC<long>(vm.GetLongValueRetriever(), new LongComparer(), ASC, DESC);
                        break;
                    default:
                        throw new Exception("Unsupported type for custom sorting: " + vm.ValueType.ToString());
                }
            }
            else
            {
                // ColumnSortDirection.None, or any value other than the two directions, throws, so
                // this sorter cannot be built for an unsorted column.
                throw new Exception("Unknown ColumnSortDirection: " + direction.ToString());
            }

            // For this one column key, the comparer chosen above is replaced by a dedicated sorter
            // for that key, whatever its value type.
            if (vm.ColumnKey == "probeset_id")
            {
                if (direction == ColumnSortDirection.Ascending)
                {
                    _comparer = new ProbesetIDSorter_ASC();
                }
                else
                {
                    _comparer = new ProbesetIDSorter_DESC();
                }
            }
        }

        /// <summary>
        /// Returns the chosen comparer's result unchanged, so the order it gives depends only on
        /// the column and direction given to the constructor.
        /// </summary>
        public int Compare(RowVM vm1, RowVM vm2)
        {
            return _comparer.Compare(vm1, vm2);
        }
    }
}
