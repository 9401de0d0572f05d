/*
 * Drives a copy-number plot where X comes from a region label, mapped through
 * CNRegionValueRetriever with LabelList, and Y comes from a float column. The plot is limited to
 * rows whose plate barcode equals Title. Setting Title replaces the barcode column's filter,
 * refreshes the table and rebuilds the plot selection. Rows selected in the sample table are
 * mirrored onto plot rows whose cel_files value matches the sample ID. The handler attached in the
 * constructor is detached in OnDispose. Column retrievers are built on first use and cached, and
 * auto-scale fits X to the label count and Y to the data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Thresholds;
using DataAccess;
using DataAccess.Services;


namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    public class MegaRegionCNPlotVM : ThresholdGraphTabVM
    {
        private readonly IDialogService _dialogService;

        private readonly ITableVM _sampleTableVM;

        private IValueRetriever<float> _xRetriever;
        private IValueRetriever<float> _yRetriever;
        private IValueRetriever<string> _sampleNameRetriever;
        private IValueRetriever<string> _cnRegionRetriever;
        private IValueRetriever<string> _cnStateRetriever;
        private IValueRetriever<string> _totalCNStateRetriever;
        /// <summary>
        /// These are the ordered region labels given to the constructor. They set the X range and
        /// feed the X retriever.
        /// </summary>
        private IReadOnlyList<string> _labelList;
        private string _title;
        private IReadOnlyList<string> _barcodeList;
        private bool _isShowLines;

        public MegaRegionCNPlotVM(ITableVM table, ITableVM sampleTableVM, IList<string> cnRegionList, ColumnVM columnX, ColumnVM columnY, IDialogService dialogService, bool isDefault)
            : base(GraphHelper.GetDefaultGraphName(GraphType.MegaRegionCNPlot), table, columnX, columnY, new MegaRegionCNPlotShapePickerVM(table), new MegaRegionCNPlotColorPickerVM(table), isDefault)
        {
            _dialogService = dialogService;
            _sampleTableVM = sampleTableVM;
            // A null region list becomes an empty list, which makes the X auto-scale range 0 to 1.
            LabelList = new ReadOnlyCollection<string>(cnRegionList ?? new List<string>());
            // This runs the Title setter, which uses _dialogService and Table and calls
            // SampleTableSelectionChanged, so both fields above must already be assigned. It picks
            // the first barcode in sorted order, or null when the table has no barcode column.
            Title = BarcodeList?.FirstOrDefault();

            ShowLinesCommand = new GenericCommand(ShowLines, true);

            if (IsGraphValid)
            {
                GraphRange rangeX;
                GraphRange rangeY;
                GetAutoScaleRange(out rangeX, out rangeY);
                SetRange(rangeX, rangeY, true);
            }

            // Both pickers skip rows that lack coordinates or belong to another plate.
            ShapePicker.IsRowValid = IsRowValid;
            ColorPicker.IsRowValid = IsRowValid;

            // Coloring defaults to CN_State and shape to Sample_CN_State when those columns exist.
            // The keys are matched case-sensitively here.
            var cnStateColumn = table.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "CN_State"));

            if (cnStateColumn != null)
                ColorPicker.ColorColumn = cnStateColumn;

            var cnStateTotalColumn = table.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Sample_CN_State"));

            if (cnStateTotalColumn != null)
                ShapePicker.ShapeColumn = cnStateTotalColumn;

            // This handler is removed again in OnDispose.
            _sampleTableVM.Collection.SelectionChanged += SampleTableSelectionChanged;
            FilterSamplesCommand = new GenericCommand(OnFilterSamples, true);
            Samples = new ObservableCollection<FilterSampleFileModel>();
            // One entry is built per sample row. A missing barcode, peg position or Pass/Fail
            // column leaves that value as an empty string. Rows whose Pass/Fail value is exactly
            // "Fail" are left out.
            foreach (var sample in sampleTableVM.Collection)
            {
                var barCodeStringRetriever = sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals("zensaro-plate-barcode", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();
                var pegPositionStringRetriever = sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals("zensaro-plate-peg-wellposition", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();
                var passFailStringRetriever = sampleTableVM.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals("Pass/Fail", StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();
                var cel = "";
                var pegPosistion = "";
                var passFailStatus = "";
                barCodeStringRetriever?.TryGetValue(sample, out cel);
                pegPositionStringRetriever?.TryGetValue(sample, out pegPosistion);
                passFailStringRetriever?.TryGetValue(sample, out passFailStatus);

                if (passFailStatus != "Fail")
                    Samples.Add(new FilterSampleFileModel(sample.ID, cel, pegPosistion, true));
            }
        }

        public ObservableCollection<FilterSampleFileModel> Samples { get; }

        public event EventHandler FilterSampleUpdated;

        public ICommand FilterSamplesCommand { get; }

        /// <summary>
        /// Built on first read and cached. It turns the X column's string value into a float
        /// position using LabelList.
        /// </summary>
        public IValueRetriever<float> ColumnXRetriever
        {
            get
            {
                if (_xRetriever != null)
                {
                    return _xRetriever;
                }

                _xRetriever = new CNRegionValueRetriever(ColumnX.GetStringValueRetriever(), LabelList);

                OnPropertyChanged(nameof(ColumnXRetriever));
                return _xRetriever;
            }
        }

        public IValueRetriever<float> ColumnYRetriever
        {
            get
            {
                if (_yRetriever != null)
                {
                    return _yRetriever;
                }

                _yRetriever = ColumnY.GetFloatValueRetriever();

                OnPropertyChanged(nameof(ColumnYRetriever));
                return _yRetriever;
            }
        }

        /// <summary>
        /// Returns null while there is no cel_files column. Null is not cached, so the lookup
        /// repeats on each read.
        /// </summary>
        public IValueRetriever<string> SampleNameRetriever
        {
            get
            {
                if (_sampleNameRetriever != null)
                {
                    return _sampleNameRetriever;
                }

                var column = Table.AllColumns
                    .FirstOrDefault(c => string.Equals(c.ColumnKey, "cel_files", StringComparison.InvariantCultureIgnoreCase));

                if (column == null)
                    return null;

                _sampleNameRetriever = column.GetStringValueRetriever();

                OnPropertyChanged(nameof(SampleNameRetriever));
                return _sampleNameRetriever;
            }
        }

        /// <summary>
        /// Same lazy, case-insensitive lookup as SampleNameRetriever, but for the CN_Region column.
        /// </summary>
        public IValueRetriever<string> CNRegionRetriever
        {
            get
            {
                if (_cnRegionRetriever != null)
                {
                    return _cnRegionRetriever;
                }

                var column = Table.AllColumns
                    .FirstOrDefault(c => string.Equals(c.ColumnKey, "CN_Region", StringComparison.InvariantCultureIgnoreCase));

                if (column == null)
                    return null;

                _cnRegionRetriever = column.GetStringValueRetriever();

                OnPropertyChanged(nameof(CNRegionRetriever));
                return _cnRegionRetriever;
            }
        }

        /// <summary>
        /// Same lazy, case-insensitive lookup as SampleNameRetriever, but for the CN_State column.
        /// </summary>
        public IValueRetriever<string> CNStateRetriever
        {
            get
            {
                if (_cnStateRetriever != null)
                {
                    return _cnStateRetriever;
                }

                var column = Table.AllColumns
                    .FirstOrDefault(c => string.Equals(c.ColumnKey, "CN_State", StringComparison.InvariantCultureIgnoreCase));

                if (column == null)
                    return null;

                _cnStateRetriever = column.GetStringValueRetriever();

                OnPropertyChanged(nameof(CNStateRetriever));
                return _cnStateRetriever;
            }
        }

        /// <summary>
        /// Same lazy, case-insensitive lookup as SampleNameRetriever, but for the Sample_CN_State
        /// column.
        /// </summary>
        public IValueRetriever<string> TotalCNStateRetriever
        {
            get
            {
                if (_totalCNStateRetriever != null)
                {
                    return _totalCNStateRetriever;
                }

                var column = Table.AllColumns
                    .FirstOrDefault(c => string.Equals(c.ColumnKey, "Sample_CN_State", StringComparison.InvariantCultureIgnoreCase));

                if (column == null)
                    return null;

                _totalCNStateRetriever = column.GetStringValueRetriever();

                OnPropertyChanged(nameof(TotalCNStateRetriever));
                return _totalCNStateRetriever;
            }
        }

        public IReadOnlyList<string> LabelList
        {
            get => _labelList;
            private set
            {
                _labelList = value;

                OnPropertyChanged(nameof(LabelList));
            }
        }

        /// <summary>
        /// The barcode of the plate being shown. The setter runs its filter and selection steps
        /// every time it is called, whatever SetField does with the value.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                SetField(ref _title, value);

                var plateFilter = Table.AllColumns.FirstOrDefault(column =>
                    string.Equals("zensaro-plate-barcode", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase));

                if (plateFilter != null)
                {
                    // Existing filters on the barcode column are cleared, so only the one Equals
                    // filter for the new plate remains.
                    plateFilter.Filters.Clear();
                    plateFilter.Filters.Add(new StringFilterVM(_dialogService, "Equals", value));
                }

                Table.UpdateFilterAndSort();

                // The filter changes which plot rows exist, so the selection is rebuilt from the
                // sample table. Sender and args are unused.
                SampleTableSelectionChanged(null, new EventArgs());
            }
        }

        /// <summary>
        /// Distinct, non-empty barcodes from Table.Collection, sorted and cached after the first
        /// success. It stays null, and is retried, when there is no barcode column.
        /// </summary>
        public IReadOnlyList<string> BarcodeList
        {
            get
            {
                if (_barcodeList != null)
                {
                    return _barcodeList;
                }
                var barcodeColumn = Table.AllColumns
                .FirstOrDefault(column => string.Equals("zensaro-plate-barcode", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase));

                var barcodeRetriever = barcodeColumn?.GetStringValueRetriever();

                if (barcodeRetriever == null)
                    return _barcodeList;

                // For example, rows with barcodes "P2", "P1", "" and "P2" give ["P1", "P2"].
                _barcodeList = Table.Collection
                    .Select(row => barcodeRetriever.TryGetValue(row, out var value) ? value : null)
                    .Where(barcode => !string.IsNullOrEmpty(barcode))
                    .Distinct()
                    .OrderBy(value => value)
                    .ToList()
                    .AsReadOnly();

                OnPropertyChanged(nameof(BarcodeList));
                return _barcodeList;
            }
        }

        public bool IsShowLines
        {
            get => _isShowLines;
            set => SetField(ref _isShowLines, value);
        }

        public ICommand ShowLinesCommand { get; }
        
        private void ShowLines()
        {
            IsShowLines = !IsShowLines;
        }

        /// <summary>
        /// X and Y are re-fitted to the changed columns. RefreshFlag is bumped only after the new
        /// range is set.
        /// </summary>
        protected override void OnColumnUpdatedOrRemoved()
        {
            base.OnColumnUpdatedOrRemoved();

            if (IsGraphValid)
            {
                GetAutoScaleRange(out var rangeX, out var rangeY);
                SetRange(rangeX, rangeY, true);

                ++RefreshFlag;
            }
        }

        /// <summary>
        /// RefreshFlag is bumped before the base handler runs.
        /// </summary>
        protected override void OnTableSelectionChanged()
        {
            ++RefreshFlag;

            base.OnTableSelectionChanged();
        }

        /// <summary>
        /// RefreshFlag is bumped before the base handler runs, as for selection changes.
        /// </summary>
        protected override void OnTableCollectionChanged()
        {
            ++RefreshFlag;

            base.OnTableCollectionChanged();
        }

        /// <summary>
        /// This only ever turns lines on. Switching the coloring away from CN_State leaves
        /// IsShowLines as it was.
        /// </summary>
        protected override void OnColorChanged()
        {
            // when user changes the coloring, we set IsShowLines to true if she color by CN_State
            IsShowLines = IsShowLines ||
                          ColorPicker?.ColorColumn != null &&
                          string.Equals(ColorPicker.ColorColumn.ColumnKey, "CN_State",
                              StringComparison.InvariantCultureIgnoreCase);

            base.OnColorChanged();
        }

        /// <summary>
        /// Replaces the whole plot selection each time. Sender and e are ignored, which lets the
        /// Title setter call this with a null sender.
        /// </summary>
        public void SampleTableSelectionChanged(object sender, EventArgs e)
        {
            // Each selected sample row is expanded into every plot row whose cel_files value
            // matches its ID, ignoring case. If GetSampleRows returns null, the row adds none.
            Table.Collection.SetSelection(_sampleTableVM.Collection.SelectedRows.SelectMany(row => GetSampleRows(row.ID) ?? Enumerable.Empty<RowVM>()));
        }

        /// <summary>
        /// Finds sample rows whose ID is in sampleNames. sampleNames is searched once per row, so
        /// pass a collection rather than a lazy query. When add is true the rows join the current
        /// selection; when false they replace it.
        /// </summary>
        public void AddSamplesToSelection(IEnumerable<string> sampleNames, bool add = true)
        {
            var sampleRows = _sampleTableVM.Collection.Where(row => sampleNames.Contains(row.ID)).ToList();
            if (add)
            {
                _sampleTableVM.Collection.AddToSelection(sampleRows);
            }
            else
            {
                _sampleTableVM.Collection.SetSelection(sampleRows);
            }

            _sampleTableVM.ScrollToSelection();
        }

        /// <summary>
        /// The remaining selection is copied with ToList before SetSelection. The Except query
        /// reads SelectedRows, and that collection would otherwise change while being enumerated.
        /// </summary>
        public void RemoveSampleFromSelection(IEnumerable<string> sampleNames)
        {
            var selectionToRemove = _sampleTableVM.Collection.Where(row => sampleNames.Contains(row.ID));
            var selection = _sampleTableVM.Collection.SelectedRows.Except(selectionToRemove).ToList();

            _sampleTableVM.Collection.SetSelection(selection);
            _sampleTableVM.ScrollToSelection();
        }

        /// <summary>
        /// Returns null when there is no Table or no cel_files column. Otherwise it returns a lazy,
        /// case-insensitive match against sampleName.
        /// </summary>
        private IEnumerable<RowVM> GetSampleRows(string sampleName)
        {
            if (Table == null || SampleNameRetriever == null)
            {
                return null;
            }

            return Table.Collection.Where(row =>
                SampleNameRetriever.TryGetValue(row, out var value) && string.Equals(value, sampleName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// FilterSampleUpdated is raised only when ShowDialog returns true.
        /// </summary>
        private void OnFilterSamples()
        {
            var filterSampleFilesView = new FilterSampleFilesView(Samples);
            var result  = _dialogService.ShowDialog("Filter Sample Filename", filterSampleFilesView, DialogButtons.OKCancel);
            if(result)
                FilterSampleUpdated?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// A row is valid when both coordinates read as non-NaN. If a barcode column exists, the
        /// row's barcode must also be non-blank and equal Title, ignoring case. With no barcode
        /// column, every row with coordinates passes. With a barcode column and a null Title, no
        /// row passes.
        /// </summary>
        private bool IsRowValid(RowVM row)
        {
            // must have valid X and Y coordinates
            if (ColumnYRetriever == null || ColumnXRetriever == null
                || !ColumnXRetriever.TryGetValue(row, out var x) || float.IsNaN(x)
                || !ColumnYRetriever.TryGetValue(row, out var y) || float.IsNaN(y))
            {
                return false;
            }

            // must be in the selected plate
            var barcodeRetriever = Table.AllColumns
                .FirstOrDefault(column => string.Equals("zensaro-plate-barcode", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase))
                ?.GetStringValueRetriever();

            if (barcodeRetriever == null)
            {
                return true;
            }

            return barcodeRetriever.TryGetValue(row, out var barcode) && !string.IsNullOrWhiteSpace(barcode) &&
                   string.Equals(Title, barcode, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// X always spans 0 to LabelList.Count + 1. Y spans the non-NaN Y values of every row in
        /// Table.Collection, not only the current plate's rows, padded by 2.5% on each side.
        /// </summary>
        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            if (!IsGraphValid)
            {
                rangeX = GraphRange.Default;
                rangeY = GraphRange.Default;
                return;
            }

            rangeX = new GraphRange(0, LabelList.Count + 1);

            // These are sentinels. If no row yields a Y value they stay unchanged, and Y falls
            // back to GraphRange.Default.
            var min = double.MaxValue;
            var max = double.MinValue;

            if (ColumnXRetriever != null && ColumnYRetriever != null)
            {
                foreach (var row in Table.Collection)
                {
                    if (!ColumnYRetriever.TryGetValue(row, out var checkValue))
                    {
                        checkValue = float.NaN;
                    }

                    if (!float.IsNaN(checkValue))
                    {
                        if (checkValue < min)
                        {
                            min = checkValue;
                        }

                        if (checkValue > max)
                        {
                            max = checkValue;
                        }
                    }
                }
            }

            if (Utils.IsMinOrMax(min) || Utils.IsMinOrMax(max))
            {
                rangeY = GraphRange.Default;
            }
            else
            {
                // For example, values from 1 to 5 give padding 0.1 and a range of 0.9 to 5.1.
                var padding = (max - min) * 0.025;
                min -= padding;
                max += padding;
                rangeY = new GraphRange(min, max);
            }

            // if min and max end up equal, make adjustments
            if (Math.Abs(rangeY.Min - rangeY.Max) < double.Epsilon)
            {
                // This happens when all Y values are equal. With every value 2, padding is 0 and
                // this builds GraphRange(4, 0).
                rangeY = new GraphRange(rangeY.Max + Math.Abs(rangeY.Max), rangeY.Max - Math.Abs(rangeY.Min));
            }

            // The range is capped to the Y column, rounded to nice values, then capped again
            // because rounding can widen it past the cap.
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
            rangeY = GraphHelper.RoundToNiceRange(rangeY);
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
        }

        /// <summary>
        /// The type is fixed, and the setter ignores any value.
        /// </summary>
        public override GraphType GraphType
        {
            get => GraphType.MegaRegionCNPlot;
            set { }
        }

        protected override FrameworkElement CreateView()
        {
            return new MegaRegionCNPlotView(_dialogService, _sampleTableVM, this);
        }

        /// <summary>
        /// Detaches the sample-table handler attached in the constructor.
        /// </summary>
        protected override void OnDispose()
        {
            if (_sampleTableVM != null)
            {
                _sampleTableVM.Collection.SelectionChanged -= SampleTableSelectionChanged;
            }

            base.OnDispose();
        }
    }
}
