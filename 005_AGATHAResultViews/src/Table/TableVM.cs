/*
 * Reads a table reader into rows that hold copies of their values, and builds one typed column per
 * reader column plus an ID column and an optional user color column. Filters and the single sort
 * column act on FullCollection and leave the shown rows in Collection and the failing ones in
 * FailedCollection. Named views store each column's order, width, visibility, sort and filters in
 * the batch settings under TableKey. Column events feed back into filtering and sorting unless
 * _suspendUpdates is set, which bulk changes use so that they refilter once at the end. Initialize
 * must run before the table is used, and Reload repeats its loading while keeping the chosen view
 * and the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// The view model of a result table: it reads its rows and columns from the table reader of the
    /// derived table, keeps the filtered and sorted rows in Collection, and keeps the named table
    /// views (columns shown, their order, widths, sorting and filters) in the batch settings under
    /// TableKey.
    /// </summary>
    public abstract class TableVM : DisposableVM, ITableVM
    {
        /// <summary>
        /// The key and the shown name of the column holding each row's user color, given as text.
        /// </summary>
        private const string UserColorKey = "user_color";
        /// <summary>
        /// The batch part holding the stored user colors; both loading and importing use this path
        /// below the batch directory.
        /// </summary>
        private const string UserColorsPart = "AxiomAnalysisSuiteData\\user_colors.bin";

        /// <summary>
        /// The synchronization context of the thread that built the table; column changes from
        /// AddOrReplaceColumns are sent to it.
        /// </summary>
        private readonly SynchronizationContext _context;
        /// <summary>
        /// Starts true, so that only rows passing the filters are shown.
        /// </summary>
        private bool _showFilteredOnly = true;
        /// <summary>
        /// Set while many columns change at once, so that their filter, sort and visibility events
        /// do not each refilter; the code that sets it refilters once when done.
        /// </summary>
        private bool _suspendUpdates;
        /// <summary>
        /// The only column the table is sorted by; null means the rows keep their FullCollection
        /// order.
        /// </summary>
        private ColumnVM _sortColumn;
        private TableViewSettingVM _selectedViewSetting;
        /// <summary>
        /// When these fields are null the getters below fall back to the batch's own values.
        /// </summary>
        private string _genomeVersion;
        private string _genomeSpecies;
        private string _ncbiVersion;
        private string _jalbeLixVersion;

        protected TableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, IFileService fileService = null)
        {
            Ensure.NotNull(analysisResult, nameof(analysisResult));
            AnalysisResult = analysisResult;
            DialogService = dialogService;
            ConfigurationService = configurationService;
            FileService = fileService;
            // Null when built off a UI thread; RunOnContext then runs column changes inline.
            _context = SynchronizationContext.Current;

            AllColumns = new ObservableCollection<ColumnVM>();
            // Empty until LoadTable runs, so filtering and copying before Initialize find no rows.
            FullCollection = new RowVM[0];
            Collection = new RowCollection();
            FailedCollection = new List<RowVM>();
            ExportCommands = new ObservableCollection<NamedGenericCommand>();
            ViewSettings = new ObservableCollection<TableViewSettingVM>();

            SaveViewSettingCommand = new GenericCommand(SaveViewSetting, true);
            ManageFiltersCommand = new GenericCommand(ManageFilters, true);
            ClearFiltersCommand = new GenericCommand(ClearFilters, true);
            CopySelectionCommand = new GenericCommand(() => CopySelection(false), true);
            SearchForwardCommand = new GenericCommand<string>(SearchForward);
        }

        public IAnalysisResult AnalysisResult { get; }

        public IDialogService DialogService { get; }

        public IConfigurationService ConfigurationService { get; }

        protected IFileService FileService { get; }

        public ObservableCollection<ColumnVM> AllColumns { get; }

        /// <summary>
        /// The visible columns in their display order.
        /// </summary>
        public IEnumerable<ColumnVM> CurrentColumns
        {
            // A new list on each get, so callers may keep it while columns change.
            get { return AllColumns.Where(c => c.IsVisible).OrderBy(c => c.ColumnOrderIndex).ToList(); }
        }

        public RowVM[] FullCollection { get; private set; }

        public RowCollection Collection { get; }

        public List<RowVM> FailedCollection { get; }

        public event EventHandler ColumnsUpdated;

        public event EventHandler CurrentColumnsChanged;

        /// <summary>
        /// Raised by ScrollToRow with the row as content; the table view scrolls it into sight.
        /// </summary>
        public event EventHandler<DatabindableEventArgs> ScrollToRowRequested;

        public bool ShowFilteredOnly
        {
            get { return _showFilteredOnly; }
            set
            {
                if (SetField(ref _showFilteredOnly, value))
                {
                    // Switching between passing rows and all rows needs Collection to be rebuilt.
                    UpdateFilterAndSort();
                }
            }
        }

        public ITableReader LoadedTableReader { get; set; }

        public ObservableCollection<NamedGenericCommand> ExportCommands { get; }

        public string GenomeVersion
        {
            get { return _genomeVersion ?? AnalysisResult.GenomeVersion; }
            protected set { _genomeVersion = value; }
        }

        public string GenomeSpecies
        {
            get { return _genomeSpecies ?? AnalysisResult.GenomeSpecies; }
            protected set { _genomeSpecies = value; }
        }

        public string NcbiVersion
        {
            get { return _ncbiVersion ?? AnalysisResult.NcbiVersion; }
            protected set { _ncbiVersion = value; }
        }

        public string JalbeLixVersion
        {
            get { return _jalbeLixVersion ?? AnalysisResult.JalbeLixVersion; }
            protected set { _jalbeLixVersion = value; }
        }

        /// <summary>
        /// The default views of the table, then the All Columns view, then the views the user
        /// saved.
        /// </summary>
        public ObservableCollection<TableViewSettingVM> ViewSettings { get; }

        /// <summary>
        /// Choosing a view applies it to the columns and remembers it in the batch settings.
        /// </summary>
        public TableViewSettingVM SelectedViewSetting
        {
            get { return _selectedViewSetting; }
            set
            {
                // Choosing the view already chosen does not apply it again, so a column changed
                // since then keeps its change.
                if (value == null || _selectedViewSetting == value) return;
                _selectedViewSetting = value;
                OnPropertyChanged(nameof(SelectedViewSetting));
                ApplyViewSetting(value);
                // The view name is stored under TableKey, so OnInitialize can choose it again the
                // next time the batch opens.
                AnalysisResult.SetSetting(TableKey, value.Name);
            }
        }

        /// <summary>
        /// The actions of the row context menu.
        /// </summary>
        public IEnumerable<TableRowAction> RowActions
        {
            get { return GetRowActions().ToList(); }
        }

        public ICommand SaveViewSettingCommand { get; }

        public ICommand ManageFiltersCommand { get; }

        public ICommand ClearFiltersCommand { get; }

        public ICommand CopySelectionCommand { get; }

        /// <summary>
        /// Selects the next row, after the selection, in which a shown cell contains the text.
        /// </summary>
        public ICommand SearchForwardCommand { get; }

        protected abstract string IDColumnName { get; }

        protected abstract string IDColumnKey { get; }

        /// <summary>
        /// The settings key of the table: the chosen view is stored under it, the saved views in
        /// the category of that name.
        /// </summary>
        protected abstract string TableKey { get; }

        protected abstract ITableReader GetTableReader();

        protected abstract IEnumerable<TableViewSettingVM> GetDefaultViewSettings();

        /// <summary>
        /// Orders a default view's columns: the listed keys first, in list order, then the others
        /// in their incoming order. Each column's ColumnOrderIndex is set to its new position.
        /// </summary>
        protected static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns, IList<string> columnOrder)
        {
            // Columns whose key is not listed sort after every listed one. For example, columns A,
            // B, C, D with order C, A give C, A, B, D with indices 0 to 3; a listed key with no
            // column is ignored.
            var ordered = columns
                .Select((column, index) => new { Column = column, Index = columnOrder.IndexOf(column.ColumnKey), Incoming = index })
                .OrderBy(item => item.Index < 0 ? columnOrder.Count : item.Index)
                .ThenBy(item => item.Incoming)
                .Select(item => item.Column)
                .ToList();

            for (var i = 0; i < ordered.Count; i++)
            {
                ordered[i].ColumnOrderIndex = i;
            }

            return ordered;
        }

        #region Loading

        public void Initialize(bool showInitializeProgress)
        {
            // BeginProcess and EndProcess are paired in a finally, so a failed load still ends the
            // process display.
            if (showInitializeProgress)
            {
                DialogService?.BeginProcess();
            }
            try
            {
                LoadTable();
                OnInitialize(showInitializeProgress);
            }
            finally
            {
                if (showInitializeProgress)
                {
                    DialogService?.EndProcess();
                }
            }
        }

        /// <summary>
        /// Runs once the rows and columns are read: builds the views and applies the chosen one.
        /// </summary>
        protected virtual void OnInitialize(bool showInitializeProgress)
        {
            LoadViewSettings();
            // A view name stored for a view that no longer exists falls back to the first view.
            var savedName = UseSavedTableSettings() ? AnalysisResult.GetSetting(TableKey) : null;
            var setting = ViewSettings.FirstOrDefault(v => v.Name == savedName) ?? ViewSettings.FirstOrDefault();
            if (setting != null)
            {
                // The field is set directly, so the stored name is not written back and the
                // equality check of the setter is skipped.
                _selectedViewSetting = setting;
                OnPropertyChanged(nameof(SelectedViewSetting));
                ApplyViewSetting(setting);
            }
            else
            {
                // Without any view the rows still have to be filtered and sorted once to fill
                // Collection.
                UpdateFilterAndSort();
            }
        }

        /// <summary>
        /// Reads the table again and keeps the chosen view and the selected rows.
        /// </summary>
        public void Reload()
        {
            // The IDs are taken before LoadTable clears the selection and replaces the rows.
            var selectedIds = new HashSet<string>(Collection.SelectedRows.Select(r => r.ID));
            var current = SelectedViewSetting;
            LoadTable();
            OnInitialize(false);
            // OnInitialize has already chosen the stored or first view; the earlier view is chosen
            // again by name, because the views are built anew and the old instance is no longer in
            // the list.
            if (current != null && ViewSettings.Any(v => v.Name == current.Name))
            {
                SelectedViewSetting = ViewSettings.First(v => v.Name == current.Name);
            }
            // Only rows in Collection can be reselected, so a selected row that no longer passes
            // the filters stays unselected.
            Collection.SetSelection(Collection.Where(r => selectedIds.Contains(r.ID)).ToList());
        }

        private void LoadTable()
        {
            // Each old column is detached before it is disposed, so its events no longer reach
            // this table.
            foreach (var column in AllColumns.ToList())
            {
                DetachColumn(column);
                column.Dispose();
            }
            AllColumns.Clear();
            Collection.ClearSelection();
            _sortColumn = null;

            // The previous reader is disposed before the new one replaces it.
            LoadedTableReader?.Dispose();
            var reader = GetTableReader();
            LoadedTableReader = reader;

            var rows = new List<RowVM>();
            if (reader != null)
            {
                reader.Reset();
                while (reader.MoveNext())
                {
                    var tableRow = reader.Current;
                    // Readers may reuse the value array of their current row, so each row keeps a
                    // copy.
                    rows.Add(new RowVM(tableRow.ID, rows.Count) { Values = tableRow.ColumnValues?.ToArray(), PassedFilter = true });
                }
            }
            FullCollection = rows.ToArray();

            // The ID column always comes first, at order index 0.
            var idColumn = new IDColumnVM(IDColumnName, IDColumnKey, DialogService, AnalysisResult);
            AddColumn(idColumn, 0);

            if (reader != null)
            {
                foreach (var tableColumn in reader.Columns)
                {
                    // The reader's ID column and a column named like IDColumnKey are skipped,
                    // since the ID column above already shows the row IDs.
                    if (string.Equals(tableColumn.Name, reader.IDColumnName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(tableColumn.Name, IDColumnKey, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var index = tableColumn.ColumnIndex;
                    // Values are taken by the column's index in each row's copied array; a row
                    // whose array is missing or too short gives null for this column.
                    var column = CreateColumn(tableColumn, FullCollection.Select(r => r.Values != null && index >= 0 && index < r.Values.Length ? r.Values[index] : null).ToArray());
                    AddColumn(column, AllColumns.Count);
                }
            }

            // User colors are added before Collection is filled and before ColumnsUpdated is
            // raised, so listeners see the full set of columns.
            LoadUserColors();
            Collection.Reset(FullCollection);
            RaiseColumnsChanged(true);
        }

        /// <summary>
        /// Adds the colors the user set on rows of this table, as the user_color column.
        /// </summary>
        private void LoadUserColors()
        {
            // Nothing is added when the table already has a user color column, as a reader may
            // give one, or when the batch has no stored colors.
            if (AllColumns.Any(c => c.ColumnKey == UserColorKey) || !AnalysisResult.PartExists(UserColorsPart))
            {
                return;
            }
            var list = AnalysisResult.UserColorManager.GetOrCreateUserColorsList(Path.Combine(AnalysisResult.DirectoryPath, UserColorsPart), UserColorsPart);
            var colors = new Dictionary<string, string>();
            foreach (var userColor in list.Values)
            {
                // For a sample listed more than once, the last color read wins.
                colors[userColor.SampleName] = userColor.UserColor.ToString();
            }
            // Without a color for any row of this table no column is added.
            if (!FullCollection.Any(r => colors.ContainsKey(r.ID)))
            {
                return;
            }
            // Rows without a stored color get an empty string, one value per row of
            // FullCollection.
            var values = FullCollection.Select(r => colors.TryGetValue(r.ID, out var color) ? color : string.Empty).ToArray();
            AddColumn(new StringNormalColumnVM(UserColorKey, UserColorKey, DialogService, AnalysisResult, values), AllColumns.Count);
        }

        /// <summary>
        /// A column of the reader's value type over the given values, one per row of FullCollection.
        /// </summary>
        private ColumnVM CreateColumn(ITableColumn tableColumn, object[] values)
        {
            var key = tableColumn.Name;
            var name = tableColumn.DisplayName ?? tableColumn.Name;
            // Nullable types are reduced to their underlying type to pick the column kind; the
            // nullable flag picks between the two variants.
            var type = Nullable.GetUnderlyingType(tableColumn.Type) ?? tableColumn.Type;
            var nullable = Nullable.GetUnderlyingType(tableColumn.Type) != null;
            var hasValues = values.Select(v => v != null).ToArray();

            // A missing float or double becomes NaN; a missing int, long or bool becomes 0 or
            // false, and its nullable column also keeps a flag for whether a value was there. For
            // example, int? values 3 and null give 3 and 0 with flags true and false.
            if (type == typeof(float))
                return new FloatNormalColumnVM(key, name, DialogService, AnalysisResult, values.Select(v => v == null ? float.NaN : Convert.ToSingle(v)).ToArray());
            if (type == typeof(double))
                return new DoubleNormalColumnVM(key, name, DialogService, AnalysisResult, values.Select(v => v == null ? double.NaN : Convert.ToDouble(v)).ToArray());
            if (type == typeof(int))
            {
                var ints = values.Select(v => v == null ? 0 : Convert.ToInt32(v)).ToArray();
                return nullable ? new IntNullableColumnVM(key, name, DialogService, AnalysisResult, ints, hasValues)
                                : new IntNormalColumnVM(key, name, DialogService, AnalysisResult, ints);
            }
            if (type == typeof(long))
            {
                var longs = values.Select(v => v == null ? 0L : Convert.ToInt64(v)).ToArray();
                return nullable ? new LongNullableColumnVM(key, name, DialogService, AnalysisResult, longs, hasValues)
                                : new LongNormalColumnVM(key, name, DialogService, AnalysisResult, longs);
            }
            if (type == typeof(bool))
            {
                var bools = values.Select(v => v != null && Convert.ToBoolean(v)).ToArray();
                return nullable ? new BoolNullableColumnVM(key, name, DialogService, AnalysisResult, bools, hasValues)
                                : new BoolNormalColumnVM(key, name, DialogService, AnalysisResult, bools);
            }
            // Every other type is shown as text, with non-string values converted to strings.
            return new StringNormalColumnVM(key, name, DialogService, AnalysisResult, values.Select(v => v as string ?? Utils.ConvertToString(v)).ToArray());
        }

        /// <summary>
        /// Adds (or, for a key already there, replaces) one column per column of the reader, its
        /// values matched to the table rows by row ID. A replaced column keeps its place, width and
        /// visibility.
        /// </summary>
        public void AddOrReplaceColumns(ITableReader reader, bool isAnnotation = false, StringComparison colKeyComparison = StringComparison.OrdinalIgnoreCase, int originalColumnIndex = -1)
        {
            if (reader == null) return;

            // When IDs repeat, the first row with that ID gets the imported values.
            var rowIndexById = new Dictionary<string, int>();
            foreach (var row in FullCollection)
            {
                if (row.ID != null && !rowIndexById.ContainsKey(row.ID))
                    rowIndexById.Add(row.ID, row.RowIndex);
            }

            // The reader's ID column only matches rows, so it gets no column of its own.
            var tableColumns = reader.Columns.Where(c => !string.Equals(c.Name, reader.IDColumnName, StringComparison.OrdinalIgnoreCase)).ToArray();
            // One value array per imported column, sized to FullCollection and holding null for
            // rows the reader does not name.
            var values = tableColumns.Select(c => new object[FullCollection.Length]).ToArray();
            reader.Reset();
            while (reader.MoveNext())
            {
                var tableRow = reader.Current;
                // Reader rows with no ID, or with an ID not in the table, are skipped; a later
                // reader row with the same ID overwrites an earlier one.
                if (tableRow?.ID == null || !rowIndexById.TryGetValue(tableRow.ID, out var rowIndex)) continue;
                for (var i = 0; i < tableColumns.Length; i++)
                {
                    var index = tableColumns[i].ColumnIndex;
                    if (index >= 0 && index < tableRow.ColumnValues.Length)
                        values[i][rowIndex] = tableRow.ColumnValues[index];
                }
            }

            // The reading above runs on the caller's thread; the column changes run on the
            // captured context, and Send makes the caller wait for them.
            RunOnContext(() =>
            {
                var nextIndex = originalColumnIndex;
                for (var i = 0; i < tableColumns.Length; i++)
                {
                    var column = CreateColumn(tableColumns[i], values[i]);
                    column.IsAnnotation = isAnnotation;
                    var existing = AllColumns.FirstOrDefault(c => string.Equals(c.ColumnKey, column.ColumnKey, colKeyComparison));
                    if (existing != null)
                    {
                        ReplaceColumn(existing, column);
                    }
                    else
                    {
                        // With originalColumnIndex set, new columns take consecutive indices from
                        // it, for example 5, 6 and 7 for three new columns; replaced columns keep
                        // their own index and use none of these. With -1 each new column takes the
                        // current column count.
                        AddColumn(column, nextIndex >= 0 ? nextIndex++ : AllColumns.Count);
                    }
                }
                RaiseColumnsChanged(true);
                UpdateFilterAndSort();
            });
        }

        /// <summary>
        /// Removes the columns from the table, and their filters and sorting with them.
        /// </summary>
        public void RemoveColumns(ColumnVM[] columns)
        {
            if (columns == null || columns.Length == 0) return;
            foreach (var column in columns)
            {
                // A column that is not in the table is skipped without being detached or disposed.
                if (!AllColumns.Remove(column)) continue;
                DetachColumn(column);
                // Removing the sort column leaves the rows unsorted.
                if (_sortColumn == column) _sortColumn = null;
                column.Dispose();
            }
            RaiseColumnsChanged(true);
            UpdateFilterAndSort();
        }

        private void AddColumn(ColumnVM column, int orderIndex)
        {
            // The order index is set before the column is added, so listeners of AllColumns see
            // its final position.
            column.ColumnOrderIndex = orderIndex;
            AllColumns.Add(column);
            AttachColumn(column);
        }

        /// <summary>
        /// Puts a new column in the place of an existing one, keeping its order, width and
        /// visibility.
        /// </summary>
        private void ReplaceColumn(ColumnVM existing, ColumnVM column)
        {
            column.ColumnOrderIndex = existing.ColumnOrderIndex;
            column.ColumnWidth = existing.ColumnWidth;
            column.IsVisible = existing.IsVisible;
            // The new column takes the old one's slot in AllColumns as well as its display order.
            var position = AllColumns.IndexOf(existing);
            DetachColumn(existing);
            AllColumns[position] = column;
            AttachColumn(column);
            // The new column's sort direction is not copied, so a replaced sort column stops
            // sorting the table.
            if (_sortColumn == existing) _sortColumn = null;
            existing.Dispose();
        }

        private void AttachColumn(ColumnVM column)
        {
            column.FilterUpdated += Column_FilterUpdated;
            column.SortDirectionChanged += Column_SortDirectionChanged;
            column.IsVisibleChanged += Column_IsVisibleChanged;
            column.CopyColumnEvent += Column_CopyColumnEvent;
        }

        private void DetachColumn(ColumnVM column)
        {
            column.FilterUpdated -= Column_FilterUpdated;
            column.SortDirectionChanged -= Column_SortDirectionChanged;
            column.IsVisibleChanged -= Column_IsVisibleChanged;
            column.CopyColumnEvent -= Column_CopyColumnEvent;
        }

        private void Column_FilterUpdated(object sender, EventArgs e)
        {
            if (!_suspendUpdates) UpdateFilterAndSort();
        }

        /// <summary>
        /// One column sorts the table at a time: sorting by a column clears the others.
        /// </summary>
        private void Column_SortDirectionChanged(object sender, EventArgs e)
        {
            var column = (ColumnVM)sender;
            if (column.SortDirection != ColumnSortDirection.None)
            {
                _sortColumn = column;
                // The earlier flag is restored rather than cleared, because this handler can run
                // inside ApplyViewSetting, which has already suspended updates.
                var wasSuspended = _suspendUpdates;
                _suspendUpdates = true;
                foreach (var other in AllColumns.Where(c => c != column))
                    other.SortDirection = ColumnSortDirection.None;
                _suspendUpdates = wasSuspended;
            }
            else if (_sortColumn == column)
            {
                // Clearing the sort of the sort column leaves the table unsorted.
                _sortColumn = null;
            }
            if (!_suspendUpdates) UpdateFilterAndSort();
        }

        private void Column_IsVisibleChanged(object sender, EventArgs e)
        {
            // Visibility changes only which columns are shown, so the rows are not filtered again.
            if (!_suspendUpdates) RaiseColumnsChanged(false);
        }

        private void Column_CopyColumnEvent(object sender, EventArgs e)
        {
            // The column's own copy command copies its name and the values of all shown rows.
            CopyColumn((ColumnVM)sender, false);
        }

        public void RaiseColumnsChanged(bool columnsUpdatedOrRemoved)
        {
            if (columnsUpdatedOrRemoved)
            {
                // Only the built-in All Columns view is rebuilt; a custom view with that name
                // keeps its stored columns.
                var allColumnsView = ViewSettings.FirstOrDefault(v => v.Name == TableViewSettingVM.ALL_COLUMN_VIEW_NAME && v.IsDefault);
                if (allColumnsView != null)
                {
                    UpdateAllColumnTableViewSettings(allColumnsView);
                }
                ColumnsUpdated?.Invoke(this, EventArgs.Empty);
            }
            OnPropertyChanged(nameof(CurrentColumns));
            CurrentColumnsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RunOnContext(Action action)
        {
            // Runs inline when no context was captured or when the caller is already on it; Send
            // is synchronous, so the action has finished when this returns.
            if (_context == null || _context == SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                _context.Send(_ => action(), null);
            }
        }

        #endregion

        #region Filtering and sorting

        /// <summary>
        /// A row passes when it passes the filters of every column; rows that fail are kept in
        /// FailedCollection. Collection then holds the passing rows (or all rows when
        /// ShowFilteredOnly is off), sorted by the sorted column.
        /// </summary>
        public void UpdateFilterAndSort()
        {
            // Only columns with at least one filter add a predicate.
            var filters = AllColumns.Where(c => c.FilterCount > 0).Select(c => c.CurrentFilter.Filter).ToList();
            FailedCollection.Clear();
            foreach (var row in FullCollection)
            {
                // With no predicates All returns true, so every row passes.
                row.PassedFilter = filters.All(f => f(row));
                if (!row.PassedFilter) FailedCollection.Add(row);
            }

            // With ShowFilteredOnly off the failing rows are still shown, but FailedCollection and
            // PassedFilter still record them.
            var rows = (ShowFilteredOnly ? FullCollection.Where(r => r.PassedFilter) : FullCollection).ToList();
            if (_sortColumn != null && _sortColumn.SortDirection != ColumnSortDirection.None)
            {
                // Without a sort column the rows keep their FullCollection order.
                rows.Sort(new TableSorter(_sortColumn, _sortColumn.SortDirection));
            }
            for (var i = 0; i < rows.Count; i++)
            {
                // LastSortIndex records each row's position in the new Collection. For example,
                // rows with values 3, 1, 2 sorted ascending get 1 at 0, 2 at 1 and 3 at 2.
                rows[i].LastSortIndex = i;
            }
            Collection.Reset(rows);
        }

        private void ClearFilters()
        {
            // Updates are suspended so that each column's UpdateFilter does not refilter; the rows
            // are filtered once at the end.
            _suspendUpdates = true;
            foreach (var column in AllColumns)
            {
                column.Filters.Clear();
                column.UpdateFilter(false);
            }
            _suspendUpdates = false;
            UpdateFilterAndSort();
        }

        private void ManageFilters()
        {
            var dialog = new ManageFilterDialog(this);
            // The filters change only after OK; the dialog is disposed whether or not it was
            // confirmed.
            if (DialogService.ShowDialog("Manage Filters", dialog, DialogButtons.OKCancel, 700, 400))
            {
                dialog.UpdateFilters();
            }
            dialog.Dispose();
        }

        #endregion

        #region Table views

        protected virtual bool UseSavedTableSettings()
        {
            return true;
        }

        /// <summary>
        /// Fills the All Columns view: every column shown, in the current order.
        /// </summary>
        protected virtual void UpdateAllColumnTableViewSettings(TableViewSettingVM allColumnTableSetting)
        {
            allColumnTableSetting.ColumnSettings.Clear();
            allColumnTableSetting.FilterSettings.Clear();
            var index = 0;
            foreach (var column in AllColumns.OrderBy(c => c.ColumnOrderIndex))
            {
                // The view uses each column's default width, not its current one, and holds no
                // filters or sorting.
                allColumnTableSetting.ColumnSettings.Add(new ColumnSetting(column.ColumnKey, index++, column.DefaultWidth, true, ColumnSortDirection.None, ColumnFilterMode.Or));
            }
        }

        private void LoadViewSettings()
        {
            ViewSettings.Clear();
            foreach (var setting in GetDefaultViewSettings())
            {
                ViewSettings.Add(setting);
            }
            // The All Columns view is built from the columns as loaded, and sits between the
            // default views and the saved ones.
            var allColumnsView = new TableViewSettingVM(TableViewSettingVM.ALL_COLUMN_VIEW_NAME, true);
            UpdateAllColumnTableViewSettings(allColumnsView);
            ViewSettings.Add(allColumnsView);

            if (!UseSavedTableSettings()) return;
            foreach (var pair in AnalysisResult.GetSettingsByCategory(TableKey) ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                // Saved views that fail to parse, that are marked default, or whose name is
                // already taken are skipped, so a saved view cannot replace a default one.
                if (TableViewSettingVM.TryParse(pair.Value, out var setting) && !setting.IsDefault
                    && ViewSettings.All(v => v.Name != setting.Name))
                {
                    AddCustomViewSetting(setting);
                }
            }
        }

        private void AddCustomViewSetting(TableViewSettingVM setting)
        {
            // Only custom views get a delete command.
            setting.DeleteCommand = new GenericCommand(() => DeleteViewSetting(setting), true);
            ViewSettings.Add(setting);
        }

        private void DeleteViewSetting(TableViewSettingVM setting)
        {
            ViewSettings.Remove(setting);
            AnalysisResult.RemoveSetting(setting.Name, TableKey);
            if (_selectedViewSetting == setting)
            {
                // Deleting the chosen view chooses the first view, which applies it and stores its
                // name.
                SelectedViewSetting = ViewSettings.FirstOrDefault();
            }
        }

        /// <summary>
        /// Saves the current columns and filters as a view under a name the user gives.
        /// </summary>
        private void SaveViewSetting()
        {
            var dialog = new SaveTableViewDialog(ViewSettings);
            if (!DialogService.ShowDialog("Save Table View", dialog, DialogButtons.OKCancel, 300, 150)) return;
            // Surrounding spaces are trimmed, so names differing only in them are stored as one
            // view.
            SaveViewSetting(dialog.ViewName.Trim());
        }

        /// <summary>
        /// Stores the table's current state as the custom view of that name and chooses it.
        /// </summary>
        public TableViewSettingVM SaveViewSetting(string name)
        {
            // A custom view of the same name is replaced; default views are never removed here.
            var existing = ViewSettings.FirstOrDefault(v => !v.IsDefault && v.Name == name);
            if (existing != null)
            {
                ViewSettings.Remove(existing);
            }
            var setting = TableViewSettingVM.CreateSetting(name, this, false);
            AnalysisResult.SetSetting(name, setting.ToString(), TableKey);
            AddCustomViewSetting(setting);
            // The view matches the current state, so it is chosen through the field and not
            // applied again.
            _selectedViewSetting = setting;
            OnPropertyChanged(nameof(SelectedViewSetting));
            AnalysisResult.SetSetting(TableKey, name);
            return setting;
        }

        /// <summary>
        /// Gives the columns the order, width, visibility, sorting and filters of the view. The
        /// last setting given for a column counts; columns the view does not name are hidden.
        /// </summary>
        protected void ApplyViewSetting(TableViewSettingVM setting)
        {
            var columnSettings = new Dictionary<string, ColumnSetting>();
            foreach (var columnSetting in setting.ColumnSettings.Where(s => s != null))
            {
                columnSettings[columnSetting.ColumnKey] = columnSetting;
            }

            // Updates are suspended so the many column changes below cause a single refilter at
            // the end.
            _suspendUpdates = true;
            _sortColumn = null;
            // Columns the view does not name take indices after its named ones. For example, a
            // view naming 3 columns places 2 other columns at indices 3 and 4, hidden.
            var nextIndex = columnSettings.Count;
            foreach (var column in AllColumns.OrderBy(c => c.ColumnOrderIndex).ToList())
            {
                column.Filters.Clear();
                // Every column's sort is cleared before the view's is set. When a view sorts more
                // than one column, the last one processed sorts the table, as each sort change
                // clears the other columns.
                column.SortDirection = ColumnSortDirection.None;
                if (columnSettings.TryGetValue(column.ColumnKey, out var columnSetting))
                {
                    column.ColumnOrderIndex = columnSetting.ColumnOrderIndex;
                    column.ColumnWidth = columnSetting.ColumnWidth;
                    column.IsVisible = columnSetting.IsVisible;
                    column.FilterMode = columnSetting.FilterMode;
                    column.SortDirection = columnSetting.SortDirection;
                    if (columnSetting.SortDirection != ColumnSortDirection.None)
                        _sortColumn = column;
                }
                else
                {
                    column.ColumnOrderIndex = nextIndex++;
                    column.IsVisible = false;
                }
            }

            foreach (var filterSetting in setting.FilterSettings)
            {
                var column = AllColumns.FirstOrDefault(c => c.ColumnKey == filterSetting.ColumnKey);
                // Filters for columns the table lacks are dropped.
                var filter = column == null ? null : filterSetting.CreateFilterVM(column, AnalysisResult, DialogService);
                if (filter != null)
                    column.Filters.Add(filter);
            }
            foreach (var column in AllColumns)
            {
                // Rebuilds each column's filter from its filter list before the rows are filtered.
                column.UpdateFilter(false);
            }
            _suspendUpdates = false;

            // Only the order and visibility of the columns changed, not the set of columns.
            RaiseColumnsChanged(false);
            UpdateFilterAndSort();
        }

        #endregion

        #region Rows

        /// <summary>
        /// The row's values in the given columns, tab separated.
        /// </summary>
        public string GetRow(RowVM row, IEnumerable<IValueRetriever<string>> columns)
        {
            // A column with no value for the row gives an empty field, so the fields stay aligned
            // with the header.
            return string.Join("\t", columns.Select(c => c.TryGetValue(row, out var value) ? value : string.Empty));
        }

        /// <summary>
        /// Puts the selected rows on the clipboard: the shown columns with a header line, or the
        /// row IDs only.
        /// </summary>
        public void CopySelection(bool idsOnly = false)
        {
            // Rows come in Collection order, as shown; selected rows hidden by filters are not
            // copied.
            var rows = Collection.Where(r => r.IsSelected).ToList();
            if (rows.Count == 0) return;

            var text = new StringBuilder();
            if (idsOnly)
            {
                foreach (var row in rows)
                    text.AppendLine(row.ID);
            }
            else
            {
                var columns = CurrentColumns.ToList();
                var retrievers = columns.Select(c => c.GetStringValueRetriever()).ToList();
                text.AppendLine(string.Join("\t", columns.Select(c => c.ColumnName)));
                foreach (var row in rows)
                    text.AppendLine(GetRow(row, retrievers));
            }
            // Nothing is copied when no shown row is selected.
            Clipboard.SetDataObject(text.ToString());
        }

        /// <summary>
        /// Puts a column on the clipboard: the values of the selected rows, or the column name and
        /// the values of all shown rows.
        /// </summary>
        public void CopyColumn(ColumnVM column, bool selectedOnly)
        {
            if (column == null) return;
            var retriever = column.GetStringValueRetriever();
            var rows = selectedOnly ? Collection.Where(r => r.IsSelected) : Collection;
            var lines = rows.Select(r => retriever.TryGetValue(r, out var value) ? value : string.Empty);
            if (!selectedOnly)
            {
                // The header line is added only when the whole column is copied.
                lines = new[] { column.ColumnName }.Concat(lines);
            }
            Clipboard.SetDataObject(string.Join(Environment.NewLine, lines));
        }

        public void ScrollToRow(RowVM row)
        {
            if (row == null) return;
            ScrollToRowRequested?.Invoke(this, new DatabindableEventArgs(row));
        }

        public void ScrollToSelection()
        {
            ScrollToRow(Collection.FirstOrDefault(r => r.IsSelected));
        }

        private void SearchForward(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || Collection.Count == 0) return;
            var retrievers = CurrentColumns.Select(c => c.GetStringValueRetriever()).ToList();
            var last = Collection.SelectedRows.LastOrDefault();
            // The search starts after the last selected row and wraps around. For example, with 10
            // rows and the last selection at index 7 it checks 8, 9, then 0 to 7, so the selected
            // row is checked last.
            var start = last == null ? 0 : Collection.IndexOf(last) + 1;
            for (var i = 0; i < Collection.Count; i++)
            {
                var row = Collection[(start + i) % Collection.Count];
                // The match is case-insensitive and looks only at the visible columns.
                if (retrievers.Any(r => r.TryGetValue(row, out var value) && value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    Collection.SetSelection(row);
                    ScrollToRow(row);
                    return;
                }
            }
            DialogService.ShowMessage(string.Format("\"{0}\" was not found.", text), "Search");
        }

        /// <summary>
        /// The background of a column's cells; null leaves them plain.
        /// </summary>
        public virtual CellBackgroundConverter.CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            return null;
        }

        protected virtual IEnumerable<TableRowAction> GetRowActions()
        {
            yield return new TableRowAction(TableRowAction.CopyCell);
            yield return new TableRowAction(TableRowAction.CopyRow);
            yield return new TableRowAction(TableRowAction.SetUserColor);
            yield return new TableRowAction(TableRowAction.RemoveUserColor);
        }

        public virtual void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null) return;
            // This base table acts only on the two copy actions: CopyRow copies the selected rows
            // with the shown columns, CopyCell copies their IDs. The other actions do nothing
            // here.
            switch (action.ActionString)
            {
                case TableRowAction.CopyRow:
                    CopySelection(false);
                    break;
                case TableRowAction.CopyCell:
                    CopySelection(true);
                    break;
            }
        }

        #endregion

        #region User colors

        /// <summary>
        /// Writes the color into the user_color column for the selected rows (or empties it when
        /// removing); the column is added on the first color.
        /// </summary>
        protected void UpdateUserColors(string colorString, bool addingCol)
        {
            var ids = new HashSet<string>(Collection.SelectedRows.Select(r => r.ID));
            // The selected rows get the color, or an empty string when removing; every other row
            // keeps its old value.
            SetUserColors(row => ids.Contains(row.ID) ? (addingCol ? colorString : string.Empty) : null);
        }

        /// <summary>
        /// Reads a text file of sample names and colors (columns cel_files and user_color), stores
        /// the colors of this table's rows in the batch and shows them in the user_color column.
        /// </summary>
        protected void ProcessImportedUserColors(string filePath)
        {
            HashSet<UserColors> imported;
            try
            {
                using (var stream = File.OpenRead(filePath))
                {
                    // When the file cannot be read the error is shown and no color is stored.
                    imported = UserColorsList.LoadValues(stream);
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowMessage(ex.Message, "Import User Colors");
                return;
            }

            var ids = new HashSet<string>(FullCollection.Select(r => r.ID));
            var colors = new Dictionary<string, string>();
            var colorsBinPath = Path.Combine(AnalysisResult.DirectoryPath, UserColorsPart);
            // Only samples of this table are stored; each is added to the batch's color file on
            // its own.
            foreach (var userColor in imported.Where(c => ids.Contains(c.SampleName)))
            {
                AnalysisResult.UserColorManager.AddToUserColorsList(colorsBinPath, UserColorsPart, new[] { userColor.SampleName }, userColor.UserColor);
                colors[userColor.SampleName] = userColor.UserColor.ToString();
            }
            SetUserColors(row => colors.TryGetValue(row.ID, out var color) ? color : null);
        }

        /// <summary>
        /// Rebuilds the user_color column; newColor gives a row's new value, or null to keep it.
        /// </summary>
        private void SetUserColors(Func<RowVM, string> newColor)
        {
            var existing = AllColumns.FirstOrDefault(c => c.ColumnKey == UserColorKey);
            var retriever = existing?.GetStringValueRetriever();
            var values = FullCollection.Select(row =>
            {
                var value = newColor(row);
                // A null from newColor keeps the row's old color, or an empty string when there
                // was no color column.
                if (value != null) return value;
                return retriever != null && retriever.TryGetValue(row, out var old) ? old : string.Empty;
            }).ToArray();

            var column = new StringNormalColumnVM(UserColorKey, UserColorKey, DialogService, AnalysisResult, values);
            if (existing != null)
            {
                ReplaceColumn(existing, column);
            }
            else
            {
                // A new color column goes after the last column in display order.
                AddColumn(column, AllColumns.Count == 0 ? 0 : AllColumns.Max(c => c.ColumnOrderIndex) + 1);
            }
            RaiseColumnsChanged(true);
            UpdateFilterAndSort();
        }

        #endregion

        protected override void OnDispose()
        {
            // Each column is detached before it is disposed, as in LoadTable; then the rows, the
            // selection and the reader are released.
            foreach (var column in AllColumns)
            {
                DetachColumn(column);
                column.Dispose();
            }
            AllColumns.Clear();
            Collection.ClearSelection();
            Collection.Clear();
            FullCollection = new RowVM[0];
            LoadedTableReader?.Dispose();
            LoadedTableReader = null;
            base.OnDispose();
        }
    }
}
