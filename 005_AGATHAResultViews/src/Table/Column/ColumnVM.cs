using AGATHA_Resources;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AGATHA_ResultViews.Table.Column
{
    /// <summary>
    /// Provides a base class for ViewModels representing columns in a table-based visual element.
    /// Encapsulates column-related properties, commands for user interactions, and behavior for managing column state such as sorting, filtering, visibility, and resizing.
    /// </summary>
    public abstract class ColumnVM : DisposableVM
    {
        protected readonly IDialogService _dialogService;
        protected readonly IAnalysisResult _analysisResult;
        public readonly SupportedColumnValueType ValueType;
        private const double MIN_COLUMN_WIDTH = 20;

        private bool _isVisible = true;
        private bool _isFilterable = true;
        private double _columnWidth;
        private ColumnSortDirection _sortDirection = ColumnSortDirection.None;
        private GroupFilter _currentFilter = GroupFilter.EmptyFilter;

        /// <summary>
        /// Gets the type of the column.
        /// </summary>
        public abstract ColumnType ColumnType { get; }

        /// <summary>
        /// Creates a copy of this column.
        /// </summary>
        /// <returns>A new ColumnVM instance representing a copy of this column.</returns>
        public abstract ColumnVM Clone();

        /// <summary>
        /// Initializes a new instance of the ColumnVM class with the specified column key, name, value type, and services.
        /// Sets up commands for user interactions such as filtering, sorting, and copying, and initializes the filter collection.
        /// </summary>
        /// <param name="columnKey">The unique key identifying the column.</param>
        /// <param name="columnName">The display name of the column.</param>
        /// <param name="valueType">The type of values contained in the column.</param>
        /// <param name="dialogService">The service used to display dialogs to the user.</param>
        /// <param name="analysisResult">The analysis result providing data for filtering and other operations.</param>
        public ColumnVM(string columnKey, string columnName, SupportedColumnValueType valueType, IDialogService dialogService, IAnalysisResult analysisResult)
        {
            ColumnKey = columnKey;
            ColumnName = columnName;
            ValueType = valueType;
            _dialogService = dialogService;
            _analysisResult = analysisResult;

            // Each command is built with a second argument of true, so it can always run whatever
            // the column's state.
            AddFilterCommand = new GenericCommand(() => CreateNewFilter(), true);
            ShowFilterDialogCommand = new GenericCommand(() => ShowFilterDialog(), true);
            SortByAscendingCommand = new GenericCommand(() => SortByAscending(), true);
            SortByDescendingCommand = new GenericCommand(() => SortByDescending(), true);
            ClearFiltersCommand = new GenericCommand(() => ClearFilters(), true);
            CopyColumnCommand = new GenericCommand(() => CopyColumn(), true);

            Filters = new ObservableCollection<Filter.FilterVM>();
            Filters.CollectionChanged += Filters_CollectionChanged;

            // DefaultWidth is virtual and runs here, inside the base constructor, so an override
            // sees the subclass before its own constructor body has run. The ID override reads
            // only ColumnKey, which is already set above. SortDirection is still None and there
            // are no filters yet, so the 25-pixel sort/filter allowance never applies at this
            // point.
            _columnWidth = DefaultWidth;
        }

        /// <summary>
        /// For columns built from their own value retriever, with no dialog service or analysis
        /// result behind them.
        /// </summary>
        public ColumnVM(string columnKey, string columnName, SupportedColumnValueType valueType)
            : this(columnKey, columnName, valueType, null, null)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the column represents an annotation.
        /// </summary>
        public bool IsAnnotation { get; set; }

        /// <summary>
        /// Gets the command used to show the filter dialog for the column.
        /// Displays a modal window presenting the column's filtering options.
        /// </summary>
        public ICommand ShowFilterDialogCommand { get; private set; }

        /// <summary>
        /// Gets the command used to sort the column in ascending order.
        /// </summary>
        public ICommand SortByAscendingCommand { get; private set; }

        /// <summary>
        /// Gets the command used to sort the column in descending order.
        /// </summary>
        public ICommand SortByDescendingCommand { get; private set; }

        /// <summary>
        /// Gets the command used to clear all filters applied to the column.
        /// </summary>
        public ICommand ClearFiltersCommand { get; private set; }

        /// <summary>
        /// Gets the command used to copy the column data.
        /// </summary>
        public ICommand CopyColumnCommand { get; private set; }

        /// <summary>
        /// Gets the command used to add a new filter to the column.
        /// </summary>
        public ICommand AddFilterCommand { get; private set; }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <remarks>
        /// Since the column can have a hyperlink as its name, this property may need to be explicitly set.
        /// </remarks>
        public string ColumnName { get; protected set; }

        /// <summary>
        /// Gets the unique identifier (key) for the column.
        /// </summary>
        public string ColumnKey { get; private set; }

        /// <summary>
        /// Gets or sets the direction in which the column header should be displayed (e.g., normal or vertical).
        /// </summary>
        public ColumnHeaderDirection ColumnHeaderDirection { get; set; }

        /// <summary>
        /// Gets a value indicating whether the column contains numeric values.
        /// Returns true if the column value type is Float, Double, Int, or Long; otherwise, false.
        /// </summary>
        public bool IsNumericColumn
        {
            get
            {
                return ValueType == SupportedColumnValueType.Float
                    || ValueType == SupportedColumnValueType.Double
                    || ValueType == SupportedColumnValueType.Int
                    || ValueType == SupportedColumnValueType.Long;
            }
        }

        /// <summary>
        /// Gets or sets the filter mode used by the column (e.g., AND/OR logic).
        /// </summary>
        public ColumnFilterMode FilterMode { get; set; }

        /// <summary>
        /// Gets the collection of filters applied to the column.
        /// </summary>
        public ObservableCollection<Filter.FilterVM> Filters { get; private set; }

        /// <summary>
        /// Occurs when the column's visibility changes.
        /// </summary>
        public event EventHandler IsVisibleChanged;

        /// <summary>
        /// Occurs when the column is requested to be copied.
        /// </summary>
        public event EventHandler CopyColumnEvent;

        /// <summary>
        /// Occurs when the column's sort direction changes.
        /// </summary>
        public event EventHandler SortDirectionChanged;

        /// <summary>
        /// Occurs when the column's filter criteria are updated.
        /// </summary>
        public event EventHandler FilterUpdated;

        /// <summary>
        /// Gets or sets the order index of the column within the table.
        /// Columns with lower index values are displayed before those with higher index values.
        /// </summary>
        public int ColumnOrderIndex { get; set; }

        /// <summary>
        /// Gets or sets the width of the column.
        /// When set, the value is rounded and constrained to the minimum column width.
        /// </summary>
        public double ColumnWidth
        {
            get { return _columnWidth; }
            set
            {
                // Rounding happens before the equality check, so values that round to the current
                // width, such as 100.4 against 100, raise no notification.
                value = Math.Round(value);

                // The check compares against the value before clamping. A request below 20 while
                // the width is already 20 still passes the check and raises PropertyChanged with
                // no change in value.
                if (_columnWidth == value) return;
                // Widths below 20 are raised to 20. For example, setting 7.6 rounds to 8 and is
                // stored as 20.
                _columnWidth = Math.Max(MIN_COLUMN_WIDTH, value);
                OnPropertyChanged("ColumnWidth");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the column.
        /// Shows or hides the column and clears filters when hiding.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                // The new value is stored before clearing filters and before raising the event, so
                // handlers see the column as already hidden with its filters removed.
                _isVisible = value;
                OnPropertyChanged("IsVisible");

                // Clear the filter if necessary
                if (!_isVisible) ClearFilters();

                if (IsVisibleChanged != null) IsVisibleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets whether the column is filterable.
        /// Sets the value to the specified boolean and notifies if the value changes.
        /// </summary>
        public bool IsFilterable
        {
            get { return _isFilterable; }
            set
            {
                // Filters are cleared on every assignment of false, even when the value did not
                // change. ClearFilters does nothing if no filter is active.
                SetField(ref _isFilterable, value, "IsFilterable");

                // Clear the filter if necessary
                if (!_isFilterable) ClearFilters();
            }
        }

        /// <summary>
        /// Gets the default width for the column, calculated based on the column name, value type, and sorting/filtering state.
        /// Ensures the column is not narrower than a minimum adjusted width depending on the content type.
        /// </summary>
        public virtual double DefaultWidth
        {
            get
            {
                // The search starts at the 20-pixel minimum and widens the header text in 5-pixel
                // steps. The result is capped at 150 before padding, so the header part is at most
                // 150 on the capped path and at most 155 on a normal fit.
                double adjWidth = CalculateBestFitWidth(MIN_COLUMN_WIDTH, ColumnName);

                if (ValueType == SupportedColumnValueType.Bool)
                {
                    if (adjWidth < 70) adjWidth = 70;
                }

                if (ValueType == SupportedColumnValueType.Float || ValueType == SupportedColumnValueType.Double)
                {
                    if (adjWidth < 40) adjWidth = 40;
                }

                // The extra 25 pixels make room for the sort or filter indicator in the header.
                // The value is read when it is needed, so it changes after sorting or filtering
                // even though ColumnWidth itself does not follow it.
                if (SortDirection != ColumnSortDirection.None || FilterCount > 0)
                {
                    adjWidth = adjWidth + 25.0;
                }

                return Math.Round(adjWidth);
            }
        }

        private static FormattedText GetFormattedText(string text, double width, TextTrimming trimming)
        {
            // A fixed 96 DPI is used, so the measurement is in device-independent units and
            // ignores the monitor's actual scaling.
            var dpiScales = new DpiScale(96.0, 96.0);
            return new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    TableConstants.CellTypeFace,
                    TableConstants.CellFontSize,
                    Brushes.Black,
                    dpiScales.PixelsPerDip)
            {
                MaxTextWidth = width,
                MaxTextHeight = TableConstants.ColumnHeaderHeight,
                MaxLineCount = TableConstants.ColumnHeaderMaxLineCount,
                Trimming = trimming
            };
        }

        private static double CalculateBestFitWidth(double width, string text)
        {
            // This stops the recursion. Text that never fits, such as one very long word, gives
            // 150 with no padding added, rather than the usual width plus 10.
            if (width >= 150) return 150;

            var formattedText = GetFormattedText(text, width, TextTrimming.CharacterEllipsis);
            var formattedTextWithoutTrimming = GetFormattedText(text, width, TextTrimming.None);


            // The text fits once its minimum width with ellipsis trimming is no smaller than the
            // minimum without trimming, so no ellipsis is needed, and it also fits inside the
            // trial width. For example, a header first fitting at 45 returns 55.
            if ((formattedText.MinWidth >= formattedTextWithoutTrimming.MinWidth) && (formattedText.MinWidth <= width))
            {
                // Add 10.0 to the width to add cell padding (5.0 * 2 = 10.0)
                return width + 10.0;
            }

            // Each step widens by 5 and recurses, so there are at most about 26 frames before the
            // 150 cap is reached.
            return CalculateBestFitWidth(width + 5.0, text);
        }

        /// <summary>
        /// Determines the supported column value type based on the specified .NET <see cref="Type"/>.
        /// </summary>
        /// <param name="valueType">The .NET <see cref="Type"/> of the value to map to a <see cref="SupportedColumnValueType"/>.</param>
        /// <returns>
        /// The corresponding <see cref="SupportedColumnValueType"/> enum member that represents the provided type. 
        /// For supported types such as <see cref="string"/>, <see cref="float"/>, <see cref="double"/>, <see cref="bool"/>, <see cref="int"/>, or <see cref="long"/>, 
        /// the appropriate enum is returned.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if <paramref name="valueType"/> does not match any supported column value types.
        /// </exception>
        public static SupportedColumnValueType GetSupportedColumnValueType(Type valueType)
        {
            if (valueType == typeof(string)) return SupportedColumnValueType.String;
            if (valueType == typeof(float)) return SupportedColumnValueType.Float;
            if (valueType == typeof(Double)) return SupportedColumnValueType.Double;
            if (valueType == typeof(bool)) return SupportedColumnValueType.Bool;
            if (valueType == typeof(int)) return SupportedColumnValueType.Int;
            if (valueType == typeof(long)) return SupportedColumnValueType.Long;
            // Only these six exact types map. A nullable type, decimal or short throws here, and
            // so does any NormalColumnVM<T> built with such a T.
            throw new Exception("Not supported value type: " + valueType.FullName);
        }

        /// <summary>
        /// Returns a string-based value retriever for this column. Override in derived classes to enable string value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not string.
        /// </exception>
        public virtual IValueRetriever<string> GetStringValueRetriever()
        {
            // Each Get...ValueRetriever throws by default. A subclass overrides only the
            // conversions it supports, so callers must pick the retriever that matches ValueType
            // or a supported conversion.
            throw new Exception("The value type of this column is not string: " + ValueType.ToString());
        }

        /// <summary>
        /// Returns a float-based value retriever for this column. Override in derived classes to enable float value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Single}"/> that retrieves the column values as floats.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not float.
        /// </exception>
        public virtual IValueRetriever<Single> GetFloatValueRetriever()
        {
            throw new Exception("The value type of this column is not float: " + ValueType.ToString());
        }

        /// <summary>
        /// Returns a double-based value retriever for this column. Override in derived classes to enable double value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Double}"/> that retrieves the column values as doubles.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not double.
        /// </exception>
        public virtual IValueRetriever<double> GetDoubleValueRetriever()
        {
            throw new Exception("The value type of this column is not double: " + ValueType.ToString());
        }

        /// <summary>
        /// Returns a boolean-based value retriever for this column. Override in derived classes to enable boolean value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Boolean}"/> that retrieves the column values as booleans.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not bool.
        /// </exception>
        public virtual IValueRetriever<bool> GetBoolValueRetriever()
        {
            throw new Exception("The value type of this column is not bool: " + ValueType.ToString());
        }

        /// <summary>
        /// Returns an integer-based value retriever for this column. Override in derived classes to enable integer value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int32}"/> that retrieves the column values as integers.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not int.
        /// </exception>
        public virtual IValueRetriever<int> GetIntValueRetriever()
        {
            throw new Exception("The value type of this column is not int: " + ValueType.ToString());
        }

        /// <summary>
        /// Returns a long-based value retriever for this column. Override in derived classes to enable long value access.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{Int64}"/> that retrieves the column values as long integers.
        /// </returns>
        /// <exception cref="Exception">
        /// Thrown if the column's value type is not long.
        /// </exception>
        public virtual IValueRetriever<long> GetLongValueRetriever()
        {
            throw new Exception("The value type of this column is not long: " + ValueType.ToString());
        }

        /// <summary>
        /// Gets or sets the current sorting direction for the column.
        /// Updates and notifies when changed, and triggers the SortDirectionChanged event if there is a change.
        /// </summary>
        public ColumnSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection == value) return;
                _sortDirection = value;
                OnPropertyChanged("SortDirection");

                if (SortDirectionChanged != null) SortDirectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the current filter for the column based on the active filters and filter mode, and optionally notifies listeners of the change.
        /// </summary>
        /// <param name="notify">Determines whether to trigger the FilterUpdated event.</param>
        public void UpdateFilter(bool notify)
        {
            // The group filter is rebuilt from scratch on every update. Filters marked not valid
            // are skipped, so FilterCount can be lower than Filters.Count.
            _currentFilter = new GroupFilter(FilterMode);
            foreach (var filter in Filters)
            {
                if (filter.IsValid) _currentFilter.AddFilter(filter.GetFilter(this));
            }

            // The non-short-circuit & evaluates both sides, but the result is the same as &&. The
            // event fires only when there are subscribers and notify is true.
            if (FilterUpdated != null & notify) FilterUpdated(this, EventArgs.Empty);

            // FilterCount is always refreshed, even when notify is false, because DefaultWidth and
            // the bindings depend on it.
            OnPropertyChanged("FilterCount");
        }

        /// <summary>
        /// Gets the currently applied filter for the column.
        /// This property reflects the combined group filter representing all current filter constraints.
        /// </summary>
        public GroupFilter CurrentFilter
        {
            get { return _currentFilter; }
        }

        /// <summary>
        /// Gets the number of filters currently applied to the column.
        /// </summary>
        public int FilterCount
        {
            get { return _currentFilter.Count; }
        }

        private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                    ((Filter.FilterVM)item).OnRequestRemove += FilterRequestRemove;
            }

            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                    ((Filter.FilterVM)item).OnRequestRemove -= FilterRequestRemove;
            }
        }

        private void FilterRequestRemove(object sender, EventArgs e)
        {
            // If the sender is not a FilterVM, the as-cast gives null and Remove does nothing.
            Filters.Remove(sender as Filter.FilterVM);
        }

        /// <summary>
        /// Creates a new filter instance for this column and adds it to the collection.
        /// </summary>
        public void CreateNewFilter()
        {
            Filters.Add(GetNewFilter());
        }

        internal Filter.FilterVM GetNewFilter()
        {
            // The filter gets a display name derived from the key, not from ColumnName, so it may
            // differ from the column header.
            return Filter.FilterVM.CreateNewFilter(this, ConvertToDisplayName(ColumnKey), _analysisResult, _dialogService);
        }


        private string ConvertToDisplayName(string key)
        {
            switch (key)
            {
                case "SampleID": return "Sample Filename";
                case "dbSNP_RS_ID": return "dbSNP RS ID";
                default: return key;
            }
        }

        /// <summary>
        /// Displays a modal dialog allowing the user to configure filtering options for the current column.
        /// The dialog presents the available filters, processes user input, and applies the updated filter criteria when confirmed.
        /// </summary>
        private void ShowFilterDialog()
        {
            var colFilterDialog = new ColumnFilterDialog(this);
            var r = _dialogService.ShowDialog(ColumnName, colFilterDialog, DialogButtons.OKCancel, 450, 190, true, true, false);
            // The filters are applied only when the dialog is confirmed. Cancel discards the
            // edits, but the dialog is disposed in both cases.
            if (r) colFilterDialog.UpdateFilter(true);
            colFilterDialog.Dispose();
        }

        private void SortByAscending()
        {
            SortDirection = ColumnSortDirection.Ascending;
        }

        private void SortByDescending()
        {
            SortDirection = ColumnSortDirection.Descending;
        }

        private void CopyColumn()
        {
            if (CopyColumnEvent != null) CopyColumnEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears all filters currently applied to the column.
        /// Typically used when hiding the column or making it non-filterable to reset its filtering state.
        /// </summary>
        private void ClearFilters()
        {
            // FilterCount counts only valid, applied filters. When none are active, nothing
            // happens, and any invalid FilterVM entries stay in Filters.
            if (FilterCount > 0)
            {
                Filters.Clear();
                // The group filter is rebuilt after clearing, so CurrentFilter becomes empty and
                // listeners are told about the change.
                UpdateFilter(true);
            }
        }

        /// <summary>
        /// Releases resources used by the ColumnVM instance.
        /// Calls the base OnDispose method, then clears the filters collection and unsubscribes from collection changed events.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // After disposal Filters is null, so any later access to filters on this instance will
            // fail.
            if (Filters != null)
            {
                Filters.ClearObservableCollection<Filter.FilterVM>();
                Filters.CollectionChanged -= Filters_CollectionChanged;
                Filters = null;
            }
        }
    }
}
