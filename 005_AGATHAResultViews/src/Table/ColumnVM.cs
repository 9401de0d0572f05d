/*
 * Models one column of a result table for the UI. An abstract base holds the column's key, name,
 * width, visibility, sort direction and editable filters, and exposes commands and events that the
 * table binds to. Typed subclasses bind a value array and decide which value retrievers the column
 * can hand out. Filters stay as editable FilterVM items until UpdateFilter folds the valid ones
 * into a GroupFilter, which FilterCount and CurrentFilter then report. Sort, visibility, copy and
 * filter changes are only recorded and signalled through events; acting on them is left to the
 * handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Library;
using AGATHA_Resources;
using static AGATHA_Library.Utils;

namespace AGATHA_ResultViews.Table {
    /// <summary>
    /// Subclasses supply ColumnType and Clone. Each value-type subclass overrides only the
    /// retriever getters it can serve, and the rest fall through to the throwing defaults below.
    /// </summary>
    public abstract class ColumnVM : DisposableVM {
        protected readonly IDialogService _dialogService;
        protected readonly IAnalysisResult _analysisResult;
        /// <summary>
        /// Set once in the constructor. It drives IsNumericColumn, the width floors in DefaultWidth
        /// and the kind of FilterVM that GetNewFilter builds.
        /// </summary>
        public readonly SupportedColumnValueType ValueType;
        
        public abstract ColumnType ColumnType { get; }
        /// <summary>
        /// Each override builds a new instance from the same key, name, services and value arrays.
        /// Visibility, filters, sort and width are not copied, so a clone starts in the default
        /// state.
        /// </summary>
        public abstract ColumnVM Clone();
        private bool _isVisible = true;
        private bool _isFilterable = true;
        private ColumnSortDirection _sortDirection = ColumnSortDirection.None;
        /// <summary>
        /// Stays GroupFilter.EmptyFilter until the first UpdateFilter call replaces it. FilterCount
        /// and CurrentFilter read this field, not Filters.
        /// </summary>
        private GroupFilter  _currentFilter = GroupFilter.EmptyFilter;
        /// <summary>
        /// ColumnKey and ColumnName are assigned before the width, because DefaultWidth is virtual
        /// and runs here: IDColumnVM's override switches on ColumnKey, and the base version
        /// measures ColumnName. Fields of derived classes, such as _columnValues, are still
        /// unassigned at this point, so an override of DefaultWidth must not read them.
        /// </summary>
        public ColumnVM(
            string columnKey,
            string columnName,
            SupportedColumnValueType valueType,
            IDialogService dialogService,
            IAnalysisResult analysisResult) {
            
            
            ColumnKey = columnKey;
            ColumnName = columnName;
            ValueType = valueType;
            _dialogService = dialogService;
            _analysisResult = analysisResult;
            AddFilterCommand = new GenericCommand(CreateNewFilter);
            ShowFilterDialogCommand = new GenericCommand(ShowFilterDialog);
            SortByAscendingCommand = new GenericCommand(SortByAscending);
            SortByDescendingCommand = new GenericCommand(SortByDescending);
            ClearFiltersCommand = new GenericCommand(ClearFilters);
            CopyColumnCommand = new GenericCommand(CopyColumn);
            Filters = new ObservableCollection<FilterVM>();
            // Subscribing here lets every FilterVM added later get its OnRequestRemove hooked to
            // this column, so a filter can ask to remove itself.
            Filters.CollectionChanged += Filters_CollectionChanged;
            // Writes the backing field directly, so no PropertyChanged is raised and the minimum
            // clamp is skipped. The shown DefaultWidth paths return at least 30, since the
            // measured width is the searched width plus 10.
            _columnWidth = DefaultWidth;
        }
        public bool IsAnnotation { get; set; }

        public ICommand ShowFilterDialogCommand { get; private set; }
        public ICommand  SortByAscendingCommand { get; private set; }
        public ICommand  SortByDescendingCommand { get; private set; }
        public ICommand ClearFiltersCommand { get; private set; }
        public ICommand  CopyColumnCommand { get; private set; }
        public ICommand  AddFilterCommand { get; private set; }

        public string ColumnName { get; protected set;  }
        public string ColumnKey { get; private set; }
        public ColumnHeaderDirection ColumnHeaderDirection { get; set; }
        /// <summary>
        /// Covers the four number types only. GetNewFilter gives these columns a NumberFilterVM
        /// carrying the exact ValueType.
        /// </summary>
        public bool IsNumericColumn {
            get {
                return ValueType == SupportedColumnValueType.Float || ValueType == SupportedColumnValueType.Double || ValueType == SupportedColumnValueType.Int || ValueType == SupportedColumnValueType.Long;
            }
        }
        /// <summary>
        /// Read only when UpdateFilter builds a new GroupFilter. Changing it has no effect on
        /// CurrentFilter until the next UpdateFilter call.
        /// </summary>
        public ColumnFilterMode FilterMode { get; set; }
        public ObservableCollection<FilterVM> Filters { get; private set; }
        public event EventHandler IsVisibleChanged;
        public event EventHandler CopyColumnEvent;
        public event EventHandler SortDirectionChanged;
        public event EventHandler FilterUpdated;
        public int ColumnOrderIndex { get; set; }
        private const double MIN_COLUMN_WIDTH = 20;
        private double _columnWidth;
        public double ColumnWidth {
            get {
                return _columnWidth;
            }
            // The incoming value is rounded before the equality check, so 120.4 counts as equal to
            // a stored 120. Values below the minimum are clamped: for example, 12.6 rounds to 13
            // and is stored as 20.
            set {
                value = Math.Round(value);
                if (_columnWidth == value) {
                    return;
                }
                _columnWidth = Math.Max(MIN_COLUMN_WIDTH, value);
                OnPropertyChanged("ColumnWidth");
            }
        }
        public bool IsVisible {
            get { return _isVisible; }
            set {
                if (_isVisible == value) {
                    return;
                }
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                // Filters are dropped before IsVisibleChanged is raised, so listeners see a hidden
                // column with no active filter. ClearFilters also raises FilterUpdated when a
                // filter was active.
                if (!_isVisible) {
                    ClearFilters();
                }
                if (IsVisibleChanged != null) {
                    IsVisibleChanged(this, EventArgs.Empty);
                }
            }
        }
        
        public bool IsFilterable {
            get { return _isFilterable; }
            set {
                SetField(ref _isFilterable, value, "IsFilterable");
                // Runs on every assignment of false, even when the value did not change.
                // ClearFilters does nothing when no filter is active, so repeating it changes
                // nothing.
                if (!_isFilterable) {
                    ClearFilters();
                }
            }
        }

        /// <summary>
        /// Measures the header text, raises the result to a per-type floor, and adds room when the
        /// column is sorted or filtered. Example: a string column whose name first passes the fit
        /// test at 45 gets 55, is raised to 70, and becomes 95 if sorted; a double column with the
        /// same name stays at 55. The result depends on sort and filter state, but only the
        /// constructor stores it into the width here.
        /// </summary>
        public virtual double DefaultWidth {
            get {
                var defaultWidth = CalculateBestFitWidth(MIN_COLUMN_WIDTH, ColumnName);
                if (ValueType == SupportedColumnValueType.String) {
                    if (defaultWidth < 70) {
                        defaultWidth = 70;
                    }
                } else if (ValueType == SupportedColumnValueType.Float ||
                           ValueType == SupportedColumnValueType.Double) {
                    if (defaultWidth < 40) {
                        defaultWidth = 40;
                    }
                }

                // Adds 25 whenever a sort direction is set or the applied filter is non-empty. For
                // example, 70 becomes 95.
                if (SortDirection != ColumnSortDirection.None || FilterCount > 0) {
                    defaultWidth += 25;
                }
                return Math.Round(defaultWidth);
            }
        }

        /// <summary>
        /// Lays out the text in the table's cell font, limited to the given width and to the header
        /// height and line count. The search below compares the MinWidth of two such layouts.
        /// </summary>
        private static FormattedText GetFormattedText(string text, double width, TextTrimming trimming) {
            return new FormattedText(text,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                TableConstants.CellTypeFace,
                TableConstants.CellFontSize,
                System.Windows.Media.Brushes.Black) {MaxTextWidth = width, MaxTextHeight = TableConstants.ColumnHeaderHeight, MaxLineCount = TableConstants.ColumnHeaderMaxLineCount, Trimming = trimming};
        }

        /// <summary>
        /// Searches upward from the starting width in steps of 5. It stops at the first width where
        /// the ellipsis-trimmed layout needs no less MinWidth than the untrimmed one and that
        /// MinWidth fits within the width, then returns that width plus 10. Starting at 20, it
        /// tries 20, 25, 30 and so on, so the recursion depth is at most 27 calls. Reaching 150
        /// returns 150, and a pass at 145 gives the largest result, 155.
        /// </summary>
        private static double CalculateBestFitWidth(double width, string text) {
            const int maxWidth = 150;
            if (width >= maxWidth) {
                return maxWidth;
            }
            var currentWidth = GetFormattedText(text, width, TextTrimming.CharacterEllipsis);
            var nextWidth = GetFormattedText(text, width, TextTrimming.None);
            if (currentWidth.MinWidth >= nextWidth.MinWidth && currentWidth.MinWidth <= width) {
                return width + 10;
            }
            return CalculateBestFitWidth(width + 5, text);
        }

        /// <summary>
        /// Matches on exact Type identity. Nullable types such as int? and any unlisted type throw,
        /// and a null argument fails on FullName with a NullReferenceException instead of this
        /// message. NormalColumnVM&lt;T&gt; calls this in its constructor, so an unsupported T
        /// fails at construction.
        /// </summary>
        public static SupportedColumnValueType GetSupportedColumnValueType(Type valueType) {
            if (valueType == typeof(string)) {
                return SupportedColumnValueType.String;
            }
            if (valueType == typeof(float)) {
                return SupportedColumnValueType.Float;
            }
            if (valueType == typeof(double)) {
                return SupportedColumnValueType.Double;
            }
            if (valueType == typeof(bool)) {
                return SupportedColumnValueType.Bool;
            }
            if (valueType == typeof(int)) {
                return SupportedColumnValueType.Int;
            }
            if (valueType == typeof(long)) {
                return SupportedColumnValueType.Long;
            }
            throw new Exception("Not supported value type: " + valueType.FullName);
        }

        /// <summary>
        /// All six default getters throw. A column supports exactly the getters its subclass
        /// overrides, either directly or as converted views of its own type.
        /// </summary>
        public virtual IValueRetriever<string> GetStringValueRetriever() {
            throw new Exception("The value type of this column is not string: " + ValueType);
        }
        public virtual IValueRetriever<float> GetFloatValueRetriever() {
            throw new Exception("The value type of this column is not float: " + ValueType);
        }
        public virtual IValueRetriever<double> GetDoubleValueRetriever() {
            throw new Exception("The value type of this column is not double: " + ValueType);
        }
        public virtual IValueRetriever<bool> GetBoolValueRetriever() {
            throw new Exception("The value type of this column is not bool: " + ValueType);
        }
        public virtual IValueRetriever<int> GetIntValueRetriever() {
            throw new Exception("The value type of this column is not int: " + ValueType);
        }
        public virtual IValueRetriever<long> GetLongValueRetriever() {
            throw new Exception("The value type of this column is not long: " + ValueType);
        }

        public ColumnSortDirection SortDirection {
            get { return _sortDirection; }
            // Setting the same direction again returns early, so a second click on Sort ascending
            // raises no further SortDirectionChanged.
            set {
                if (_sortDirection == value) {
                    return;
                }
                _sortDirection = value;
                OnPropertyChanged("SortDirection");
                SortDirectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilds the active filter from scratch each time. A fresh GroupFilter in the current
        /// FilterMode receives one filter per FilterVM whose IsValid is true, so invalid entries
        /// stay in Filters but are not applied.
        /// </summary>
        public void UpdateFilter(bool notify) {
            _currentFilter = new GroupFilter(FilterMode);
            foreach (var filter in Filters) {
                if (filter.IsValid) {
                    _currentFilter.AddFilter(filter.GetFilter(this));
                }
            }
            if ( FilterUpdated != null & notify) {
                FilterUpdated(this, EventArgs.Empty);
            }

            // Raised whatever the value of notify, so bindings on FilterCount update even when
            // FilterUpdated is suppressed.
            OnPropertyChanged("FilterCount");
        }

        public GroupFilter CurrentFilter => _currentFilter;

        /// <summary>
        /// Reports the GroupFilter built by the last UpdateFilter, not Filters.Count. Newly added
        /// or invalid FilterVMs do not change it until UpdateFilter runs.
        /// </summary>
        public int FilterCount {
            get { return _currentFilter.Count; }
        }


        /// <summary>
        /// Keeps a FilterVM's remove request wired only while the item is in Filters: added items
        /// gain the handler, and removed or replaced items lose it.
        /// </summary>
        private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (var newItem in e.NewItems) {
                    ((FilterVM)newItem).OnRequestRemove += FilterRequestRemove;
                }
            }

            if (e.OldItems != null) {
                foreach (var oldItem in e.OldItems) {
                    ((FilterVM)oldItem).OnRequestRemove -= FilterRequestRemove;
                }
            }
        }

        /// <summary>
        /// Only edits Filters, so CurrentFilter still applies the removed filter until UpdateFilter
        /// runs again. A sender that is not a FilterVM becomes null after the as-cast, and nothing
        /// is removed.
        /// </summary>
        private void FilterRequestRemove(object sender, EventArgs e) {
            Filters.Remove(sender as FilterVM);
        }


        /// <summary>
        /// The new filter starts empty and is not applied until UpdateFilter is called.
        /// </summary>
        public void CreateNewFilter() {
            Filters.Add(GetNewFilter());
        }
        /// <summary>
        /// String and Bool columns share string-style filters, except that the keys probeset_id and
        /// SampleID get dedicated filter types that also receive the analysis result. The keys are
        /// compared case-sensitively. Numeric columns get a NumberFilterVM, and any other ValueType
        /// throws.
        /// </summary>
        internal FilterVM GetNewFilter() {
            
            if (ValueType == SupportedColumnValueType.String || ValueType == SupportedColumnValueType.Bool) {
                if (ColumnKey == "probeset_id") {
                    return new ProbesetFilterVM(_analysisResult, _dialogService, null, null);
                }
                if (ColumnKey == "SampleID") {
                    return new SamplesFilterVM(_analysisResult, _dialogService, null, null);
                }
                return new StringFilterVM(_dialogService, null, null);
            } else if (IsNumericColumn) {
                return new NumberFilterVM(ValueType);
            }
            throw new Exception("Unsupported Column Type: " + ValueType);
        }



        /// <summary>
        /// The dialog works on this column through the reference passed to it. Only when ShowDialog
        /// returns true does dialog.UpdateFilter(true) run; the dialog is disposed after either
        /// result.
        /// </summary>
        private void ShowFilterDialog() {
            var dialog = new ColumnFilterDialog(this);
            if (_dialogService.ShowDialog(ColumnName, dialog, DialogButtons.OK, 450, 190, true, true, false)) {
                dialog.UpdateFilter(true);
            }
            dialog.Dispose();
        }



        private void SortByAscending() {
           SortDirection = ColumnSortDirection.Ascending;
        }

        private void SortByDescending() {
            SortDirection = ColumnSortDirection.Descending;
        }
        /// <summary>
        /// Only raises CopyColumnEvent, so the copying itself is done by whichever handler
        /// subscribes.
        /// </summary>
        private void CopyColumn() {
            CopyColumnEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Guarded by FilterCount rather than Filters.Count, so FilterVMs that were added but never
        /// applied stay in place when no filter is active. Otherwise the list is emptied, and
        /// UpdateFilter(true) builds an empty composite and raises FilterUpdated.
        /// </summary>
        private void ClearFilters() {
            if (FilterCount > 0) {
                Filters.Clear();
                UpdateFilter(true);
            }
        }

        /// <summary>
        /// Detaches the collection handler and sets Filters to null. After disposal, members that
        /// iterate or add to Filters, such as UpdateFilter or CreateNewFilter, throw
        /// NullReferenceException.
        /// </summary>
        protected override void OnDispose() {
            base.OnDispose();
            if (Filters != null) {
                Filters.ClearObservableCollection();
                Filters.CollectionChanged -= Filters_CollectionChanged;
                Filters = null;
            }
        }
    }


    /// <summary>
    /// A string column with no value array of its own; its string retriever is a new IDRetriever
    /// each time.
    /// </summary>
    public class IDColumnVM : ColumnVM {
        /// <summary>
        /// Takes name before key, the reverse of the other column constructors. The base call
        /// passes them back in ColumnVM's order, and Clone passes them in this class's order.
        /// </summary>
        public IDColumnVM(
            string columnName,
            string columnKey,
            IDialogService dialogService,
            IAnalysisResult analysisResult)
            : base (
                columnKey,
                columnName,
                SupportedColumnValueType.String,
                dialogService,
                analysisResult) {
            
        }
        public override ColumnType ColumnType => ColumnType.ID;

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new IDRetriever();
        }

        /// <summary>
        /// Gives fixed widths to the two known ID keys, with no header measurement and no sort or
        /// filter padding; other keys use the measured width. This runs from the base constructor
        /// and works because ColumnKey is assigned before the width is computed.
        /// </summary>
        public override double DefaultWidth {
            get {
                switch (ColumnKey) {
                    case "SampleID":
                        return 170;
                    case "probeset_id":
                        return 100;
                    default:
                        return base.DefaultWidth;
                }
            }
        }


        public override ColumnVM Clone() {
            return new IDColumnVM(ColumnName, ColumnKey, _dialogService, _analysisResult);
        }
    }

    /// <summary>
    /// Stores the caller's array by reference. Clones and every retriever built from it read the
    /// same array, so later writes to it appear in all columns sharing it.
    /// </summary>
    public abstract class NormalColumnVM<T> : ColumnVM {
        protected readonly T[] _columnValues;
        public NormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            T[] columnValues) 
            : base(
                columnKey,
                columnName,
                GetSupportedColumnValueType(typeof(T)),
                dialogService,
                analysisResult) {
            
            _columnValues = columnValues;
        }

        public override ColumnType ColumnType => ColumnType.Normal;
    }
    public class StringNormalColumnVM : NormalColumnVM<string> {
        
        public StringNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            string[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            
        }

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetriever<string>(_columnValues);
        }

        public override ColumnVM Clone() {
            return new StringNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    public class HyperlinkNormalVolumnVM : StringNormalColumnVM {
        
        public HyperlinkNormalVolumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, string[] columnValues) : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
        }
        /// <summary>
        /// Differs from StringNormalColumnVM only in ColumnType and in cloning to its own type.
        /// Without this Clone override, a clone would come back as a plain string column.
        /// </summary>
        public override ColumnType ColumnType => ColumnType.Hyperlink;
        public override ColumnVM Clone() {
            return new HyperlinkNormalVolumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }
    public class IntNormalColumnVM : NormalColumnVM<int> {
        public IntNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            int[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
        }

        /// <summary>
        /// The float, string and long retrievers below wrap the virtual GetIntValueRetriever. In
        /// IntNullableColumnVM they therefore pick up the nullable retriever without further
        /// overrides.
        /// </summary>
        public override IValueRetriever<int> GetIntValueRetriever() {
            return new ColumnValueRetriever<int>(_columnValues);
        }

        public override IValueRetriever<float> GetFloatValueRetriever() {
            return new ColumnValueRetrieverWithConverter<float, int>(GetIntValueRetriever(), new ColumnFloatConverter());
        }

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetrieverWithConverter<string,  int>(GetIntValueRetriever(), new  ColumnStringConverter());
        }

        public override IValueRetriever<long> GetLongValueRetriever() {
            return new ColumnValueRetrieverWithConverter<long, int>(GetIntValueRetriever(), new ColumnLongConverter());
        }

        public override ColumnVM Clone() {
            return new IntNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    public class FloatNormalColumnVM : NormalColumnVM<float> {
        public FloatNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            float[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            
            // Rounds the caller's array in place through RoundFloat. Because the array is shared,
            // the caller sees the rounded values, and each Clone applies the rounding again to the
            // same array.
            for (var i = 0; i < columnValues.Length; i++) {
                columnValues[i] = RoundFloat(columnValues[i]);
            }
        }

        public override IValueRetriever<float> GetFloatValueRetriever() {
            return new ColumnValueRetriever<float>(_columnValues);
        }

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetrieverWithConverter<string, float>(GetFloatValueRetriever(), new ColumnStringConverter());
        }

        public override ColumnVM Clone() {
            return new FloatNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    public class DoubleNormalColumnVM : NormalColumnVM<double> {
        public DoubleNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            double[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            
            // Rounds the shared array in place with RoundDouble, with the same effect on the
            // caller and on clones as in the float column.
            for (var i = 0; i < columnValues.Length; i++) {
                columnValues[i] = RoundDouble(columnValues[i]);
            }
        }

        public override IValueRetriever<double> GetDoubleValueRetriever() {
            return new ColumnValueRetriever<double>(_columnValues);
        }

        /// <summary>
        /// Supplies double, float and string retrievers; the int, long and bool getters still
        /// throw.
        /// </summary>
        public override IValueRetriever<float> GetFloatValueRetriever() {
            return new ColumnValueRetrieverWithConverter<float, double>(GetDoubleValueRetriever(), new  ColumnFloatConverter());
        }

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetrieverWithConverter<string,  double>(GetDoubleValueRetriever(), new  ColumnStringConverter());
        }

        public override ColumnVM Clone() {
            return new DoubleNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }

    public class BoolNormalColumnVM : NormalColumnVM<bool> {
        public BoolNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            bool[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            
        }
        public override IValueRetriever<bool> GetBoolValueRetriever() {
            return new ColumnValueRetriever<bool>(_columnValues);
        }

        /// <summary>
        /// Wraps the virtual bool getter, so BoolNullableColumnVM's override also feeds the string
        /// view.
        /// </summary>
        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetrieverWithConverter<string,  bool>(GetBoolValueRetriever(), new  ColumnStringConverter());
        }

        public override ColumnVM Clone() {
            return new BoolNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }
    
    public class LongNormalColumnVM : NormalColumnVM<long> {
        public LongNormalColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            long[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            
        }

        public override IValueRetriever<long> GetLongValueRetriever() {
            return new ColumnValueRetriever<long>(_columnValues);
        }

        public override IValueRetriever<string> GetStringValueRetriever() {
            return new ColumnValueRetrieverWithConverter<string,  long>(GetLongValueRetriever(), new ColumnStringConverter());
        }

        /// <summary>
        /// Supplies long, string and float retrievers; asking for int, double or bool throws.
        /// </summary>
        public override IValueRetriever<float> GetFloatValueRetriever() {
            return new ColumnValueRetrieverWithConverter<float, long>(GetLongValueRetriever(), new ColumnFloatConverter());
        }

        public override ColumnVM Clone() {
            return new LongNormalColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues);
        }
    }


    /// <summary>
    /// Keeps a second array, hasValues, which is handed to NullableColumnValueRetriever together
    /// with the values. Only the int getter is replaced; the inherited converters wrap it.
    /// </summary>
    public class IntNullableColumnVM : IntNormalColumnVM {
        private readonly bool[] _hasValues;
        public IntNullableColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            int[] columnValues,
            bool[] hasValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            _hasValues = hasValues;
        }

        public override IValueRetriever<int> GetIntValueRetriever() {
            return new NullableColumnValueRetriever<int>(_columnValues, _hasValues);
        }

        public override ColumnVM Clone() {
            return new IntNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }
    
    /// <summary>
    /// Same pattern as the int nullable column. The string retriever inherited from the bool column
    /// wraps this getter.
    /// </summary>
    public class BoolNullableColumnVM : BoolNormalColumnVM {
        private readonly bool[] _hasValues;
        public BoolNullableColumnVM(
            string columnKey,
            string columnName,
            IDialogService dialogService,
            IAnalysisResult analysisResult,
            bool[] columnValues,
            bool[] hasValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            _hasValues = hasValues;
        }

        public override IValueRetriever<bool> GetBoolValueRetriever() {
            return new NullableColumnValueRetriever<bool>(_columnValues, _hasValues);
        }

        public override ColumnVM Clone() {
            return new BoolNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }
    /// <summary>
    /// Same pattern for long values. The inherited string and float converters wrap the nullable
    /// long retriever.
    /// </summary>
    public class LongNullableColumnVM : LongNormalColumnVM {
        private readonly bool[] _hasValues;
        public LongNullableColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, long[] columnValues, bool[] hasValues) : base(columnKey, columnName, dialogService, analysisResult, columnValues) {
            _hasValues = hasValues;
        }

        public override IValueRetriever<long> GetLongValueRetriever() {
            return new NullableColumnValueRetriever<long>(_columnValues, _hasValues);
        }

        /// <summary>
        /// Both the value array and the hasValues array are shared with the clone, not copied.
        /// </summary>
        public override ColumnVM Clone() {
            return new LongNullableColumnVM(ColumnKey, ColumnName, _dialogService, _analysisResult, _columnValues, _hasValues);
        }
    }
}
