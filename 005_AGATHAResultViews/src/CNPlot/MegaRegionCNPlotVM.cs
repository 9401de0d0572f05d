/*
 * Plots copy-number data for one plate at a time. Rows of the region table go on X by CN region,
 * mapped through the region label list, and a numeric column goes on Y. Setting Title picks the
 * plate: it replaces the barcode column's filters and rebuilds the selection, and IsRowValid then
 * keeps only rows of that plate with usable X and Y values. Selection flows from the sample table
 * into the plot, where each selected sample's ID is matched against the cel_files column. Column
 * retrievers and the barcode list are looked up lazily and cached once found. The constructor
 * subscribes to the sample table's selection changes and OnDispose removes that handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_Resources;

namespace AGATHA_ResultViews.CNPlot
{
    public class MegaRegionCNPlotVM : ThresholdGraphTabVM
    {
        /// <summary>
        /// Samples from the sample table whose Pass/Fail value is not exactly "Fail", built once in
        /// the constructor and handed to the filter dialog.
        /// </summary>
        public ObservableCollection<FilterSampleFileModel> Samples { get; }
        /// <summary>
        /// Raised only when the filter dialog returns true.
        /// </summary>
        public event EventHandler FilterSampleUpdated;

        #region Commands

        public ICommand FilterSamplesCommand { get; }

        #endregion

        #region Properties

        private readonly IDialogService _dialogService;
        /// <summary>
        /// Sample table whose selected rows decide which plot rows are selected; its
        /// SelectionChanged handler is attached in the constructor and removed in OnDispose.
        /// </summary>
        private readonly TableVM _sampleTableVM;

        private IValueRetriever<float> _xRetriever;
        /// <summary>
        /// Turns ColumnX's string values into floats using LabelList; it is built on first read and
        /// kept, so it uses the label list set in the constructor.
        /// </summary>
        public IValueRetriever<float> ColumnXRetriever
        {
            get
            {
                if (_xRetriever != null) return _xRetriever;
                _xRetriever = new CNRegionValueRetriever(ColumnX.GetStringValueRetriever(), LabelList);
                OnPropertyChanged();
                return _xRetriever;
            }
        }

        private IValueRetriever<float> _yRetriever;
        /// <summary>
        /// Cached after the first read; nothing in this class clears it.
        /// </summary>
        public IValueRetriever<float> ColumnYRetriever
        {
            get
            {
                if (_yRetriever != null) return _yRetriever;
                _yRetriever = ColumnY.GetFloatValueRetriever();
                OnPropertyChanged();
                return _yRetriever;
            }
        }

        private IValueRetriever<string> _sampleNameRetriever;
        /// <summary>
        /// Looks up the cel_files column ignoring case; a missing column gives null without
        /// caching, so the lookup is retried on the next read. CNRegionRetriever, CNStateRetriever
        /// and TotalCNStateRetriever follow the same pattern for their own columns.
        /// </summary>
        public IValueRetriever<string> SampleNameRetriever
        {
            get
            {
                if (_sampleNameRetriever != null) return _sampleNameRetriever;
                var column = Table.AllColumns.FirstOrDefault(col => string.Equals(col.ColumnKey, "cel_files", StringComparison.InvariantCultureIgnoreCase));
                if (column == null) return null; // This is used for the sample names retriever to be not available. It is not an "ERROR"
                _sampleNameRetriever = column.GetStringValueRetriever();
                OnPropertyChanged();
                return _sampleNameRetriever;
            }
        }

        private IValueRetriever<string> _cnRegionRetriever;
        public IValueRetriever<string> CNRegionRetriever
        {
            get
            {
                if (_cnRegionRetriever != null) return _cnRegionRetriever;
                var column = Table.AllColumns.FirstOrDefault(col => string.Equals(col.ColumnKey, "CN_Region", StringComparison.InvariantCultureIgnoreCase));
                if (column == null) return null;
                _cnRegionRetriever = column.GetStringValueRetriever();
                OnPropertyChanged();
                return _cnRegionRetriever;
            }
        }

        private IValueRetriever<string> _cnStateRetriever;
        public IValueRetriever<string> CNStateRetriever
        {
            get
            {
                if (_cnStateRetriever != null) return _cnStateRetriever;
                var column = Table.AllColumns.FirstOrDefault(col => string.Equals(col.ColumnKey, "CN_State", StringComparison.InvariantCultureIgnoreCase));
                if (column == null) return null;
                _cnStateRetriever = column.GetStringValueRetriever();
                OnPropertyChanged();
                return _cnStateRetriever;
            }
        }
        
        private IValueRetriever<string> _totalCNStateRetriever;
        public IValueRetriever<string> TotalCNStateRetriever
        {
            get
            {
                if (_totalCNStateRetriever != null) return _totalCNStateRetriever;
                var column = Table.AllColumns.FirstOrDefault(col => string.Equals(col.ColumnKey, "Sample_CN_State", StringComparison.InvariantCultureIgnoreCase));
                if (column == null) return null;
                _totalCNStateRetriever = column.GetStringValueRetriever();
                OnPropertyChanged();
                return _totalCNStateRetriever;
            }
        }

        private IReadOnlyList<string> _labelList;
        /// <summary>
        /// Region labels given to the constructor (empty when null); both the X retriever and the X
        /// auto range are built from it.
        /// </summary>
        public IReadOnlyList<string> LabelList
        {
            get => _labelList;
            private set
            {
                _labelList = value;
                OnPropertyChanged();
            }
        }

        private string _title;
        /// <summary>
        /// Setting it switches the plot to that plate: every filter on the zensaro-plate-barcode
        /// column is replaced by one Equals filter, the table is refiltered, and IsRowValid
        /// compares each row's barcode against this value.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                SetField(ref _title, value);

                var column = Table.AllColumns.FirstOrDefault(col => string.Equals("zensaro-plate-barcode", col.ColumnKey, StringComparison.InvariantCultureIgnoreCase));
                if (column != null)
                {
                    column.Filters.Clear();
                    column.Filters.Add(new StringFilterVM(_dialogService, "Equals", value));
                }
                Table.UpdateFilterAndSort();
                // The handler ignores its arguments, so a null sender is fine here; it rebuilds
                // the plot selection after refiltering.
                SampleTableSelectionChanged(null, new EventArgs());
            }
        }

        private IReadOnlyList<string> _barcodeList;

        /// <summary>
        /// Distinct non-empty plate barcodes of the region table, sorted ascending; e.g. rows with
        /// B2, A1, B2 and an empty value give A1, B2. Without a barcode column it returns null and
        /// tries again on the next read.
        /// </summary>
        public IReadOnlyList<string> BarcodeList
        {
            get
            {
                if (_barcodeList != null) return _barcodeList;

                var barcodeColumn = Table.AllColumns.FirstOrDefault(column => string.Equals("zensaro-plate-barcode", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase));
                var barcodeRetriever = barcodeColumn?.GetStringValueRetriever();
                if (barcodeRetriever == null) return _barcodeList;

                _barcodeList = Table.Collection.Select(row => barcodeRetriever.TryGetValue(row, out var barcode) ? barcode : null)
                    .Where(barcode => !string.IsNullOrEmpty(barcode)).Distinct().OrderBy(value => value)
                    .ToList().AsReadOnly();

                OnPropertyChanged();
                return _barcodeList;
            }
        }

        private bool _isShowLines;

        /// <summary>
        /// Flipped by ShowLinesCommand and forced on when the color column becomes CN_State.
        /// </summary>
        public bool IsShowLines
        {
            get => _isShowLines;
            set => SetField(ref _isShowLines, value);
        }

        public ICommand ShowLinesCommand { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// The dialog service and sample table are assigned before Title, because the Title setter
        /// builds a filter with the service and reads the sample table's selection. LabelList is
        /// set first so the X retriever sees it whenever it is built.
        /// </summary>
        public MegaRegionCNPlotVM(TableVM table, TableVM sampleTableVM, IList<string> cnRegionList, ColumnVM columnX, ColumnVM columnY, IDialogService dialogService, bool isDefault)
            : base(GraphHelper.GetDefaultGraphName(GraphType.MegaRegionCNPlot), table, columnX, columnY, new MegaRegionCNPlotShapePickerVM(table), new MegaRegionCNPlotColorPickerVM(new TableVMAdapter(table)), isDefault)
        {
            _dialogService = dialogService;
            _sampleTableVM = sampleTableVM;
            LabelList = new ReadOnlyCollection<string>(cnRegionList ?? new List<string>());
            // Starts on the first barcode in sorted order, or null when there is no barcode column
            // or no barcodes.
            Title = BarcodeList?.FirstOrDefault(); // plate barcode
            ShowLinesCommand = new GenericCommand(ShowLines);

            if (IsGraphValid)
            {
                GetAutoScaleRange(out var rangeX, out var rangeY);
                SetRange(rangeX, rangeY, true);
            }

            // Both pickers share the plot's row check, so they judge rows by current plate and
            // usable X and Y.
            ShapePicker.IsRowValid = IsRowValid;
            ColorPicker.IsRowValid = IsRowValid;
            
            // Colors default to CN_State and shapes to Sample_CN_State when those columns exist;
            // these two keys are matched case-sensitively, unlike the other column lookups here.
            var colorColumn = table.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "CN_State"));
            if (colorColumn != null)
            {
                ColorPicker.ColorColumn = colorColumn;
            }

            var shapeColumn = table.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "Sample_CN_State"));
            if (shapeColumn != null)
            {
                ShapePicker.ShapeColumn = shapeColumn;
            }

            // Removed again in OnDispose.
            _sampleTableVM.Collection.SelectionChanged += SampleTableSelectionChanged;
            FilterSamplesCommand = new GenericCommand(OnFilterSamples);
            Samples = new ObservableCollection<FilterSampleFileModel>();
            foreach (var row in sampleTableVM.Collection)
            {
                var barcodeRetriever = sampleTableVM.AllColumns
                    .FirstOrDefault(c => c.ColumnKey.Equals("zensaro-plate-barcode", StringComparison.InvariantCultureIgnoreCase))?
                    .GetStringValueRetriever();

                var wellRetriever = sampleTableVM.AllColumns
                    .FirstOrDefault(c => c.ColumnKey.Equals("zensaro-plate-peg-wellposition",  StringComparison.InvariantCultureIgnoreCase))?
                    .GetStringValueRetriever();

                var passFailRetriever = sampleTableVM.AllColumns
                    .FirstOrDefault(c => c.ColumnKey.Equals("Pass/Fail", StringComparison.InvariantCultureIgnoreCase))?
                    .GetStringValueRetriever();

                // These stay empty when a column is missing, because the null-conditional call
                // then never runs; a missing Pass/Fail column therefore keeps every sample.
                var barcode = "";
                var wellPosition = "";
                var passFail = "";

                barcodeRetriever?.TryGetValue(row, out barcode);
                wellRetriever?.TryGetValue(row, out wellPosition);
                passFailRetriever?.TryGetValue(row, out passFail);

                // Only an exact, case-sensitive "Fail" excludes a sample; each model is keyed by
                // the sample row ID.
                if (passFail != "Fail") Samples.Add(new FilterSampleFileModel(row.ID, barcode, wellPosition));
            }
        }

        #endregion

        private void ShowLines()
        {
            IsShowLines = !IsShowLines;
        }

        #region OnTable****

        /// <summary>
        /// After the base handling, recomputes both auto ranges for the changed columns and bumps
        /// RefreshFlag; an invalid graph keeps its current range.
        /// </summary>
        protected override void OnColumnUpdatedOrRemoved()
        {
            base.OnColumnUpdatedOrRemoved();
            if (!IsGraphValid) return;
            GetAutoScaleRange(out var rangeX, out var rangeY);
            SetRange(rangeX, rangeY, true);
            RefreshFlag++;
        }

        /// <summary>
        /// Bumps RefreshFlag before the base class handles the change; OnTableCollectionChanged
        /// does the same.
        /// </summary>
        protected override void OnTableSelectionChanged()
        {
            RefreshFlag++;
            base.OnTableSelectionChanged();
        }

        protected override void OnTableCollectionChanged()
        {
            RefreshFlag++;
            base.OnTableCollectionChanged();
        }

        protected override void OnColorChanged()
        {
            // This switches lines on when the color column becomes CN_State but never switches
            // them off, so lines that are already shown stay on through color changes.
            IsShowLines = IsShowLines || string.Equals(ColorPicker?.ColorColumn?.ColumnKey, "CN_State", StringComparison.InvariantCultureIgnoreCase);
            base.OnColorChanged();
        }

        #endregion

        /// <summary>
        /// Replaces the plot selection with every region row of the selected samples, matching
        /// sample row ID to cel_files while ignoring case; e.g. selecting S1.CEL selects all rows
        /// whose cel_files is s1.cel. Without a cel_files column the selection is cleared.
        /// </summary>
        public void SampleTableSelectionChanged(object sender, EventArgs e)
        {
            Table.Collection.SetSelection(_sampleTableVM.Collection.SelectedRows.SelectMany(row => GetSampleRows(row.ID)));
        }

        /// <summary>
        /// Finds sample-table rows whose ID is in sampleNames by exact match. When add is true they
        /// extend the current selection, otherwise they replace it. The table then scrolls to the
        /// selection.
        /// </summary>
        public void AddSamplesToSelection(IEnumerable<string> sampleNames, bool add = true)
        {
            var rows = _sampleTableVM.Collection.Where(row => sampleNames.Contains(row.ID)).ToList();
            if (add) _sampleTableVM.Collection.AddToSelection(rows);
            else _sampleTableVM.Collection.SetSelection(rows);
            _sampleTableVM.ScrollToSelection();
        }

        /// <summary>
        /// Keeps the current sample selection minus rows whose ID is in sampleNames; names that are
        /// not selected have no effect.
        /// </summary>
        public void RemoveSampleFromSelection(IEnumerable<string> sampleNames)
        {
            var rows = _sampleTableVM.Collection.Where(row => sampleNames.Contains(row.ID));
            var remainingRows = _sampleTableVM.Collection.SelectedRows.Except(rows).ToList();
            _sampleTableVM.Collection.SetSelection(remainingRows);
            _sampleTableVM.ScrollToSelection();
        }

        private IEnumerable<RowVM> GetSampleRows(string sampleName)
        {
            // Empty when there is no table or no cel_files column.
            if (Table == null || SampleNameRetriever == null) return Enumerable.Empty<RowVM>();
            return Table.Collection.Where(row => SampleNameRetriever.TryGetValue(row, out var name) && string.Equals(name, sampleName, StringComparison.InvariantCultureIgnoreCase));
        }

        private void OnFilterSamples()
        {
            var view = new FilterSampleFilesView(Samples);
            if (_dialogService.ShowDialog("Filter Sample Filename", view))
            {
                FilterSampleUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
        private bool IsRowValid(RowVM row)
        {
            // A row passes only if both retrievers exist and give non-NaN values. When the table
            // has a barcode column, the row must also have a non-blank barcode equal to Title,
            // ignoring case. Without that column any row with valid X and Y passes.
            if (ColumnYRetriever == null || ColumnXRetriever == null ||
                !ColumnXRetriever.TryGetValue(row, out var x) || float.IsNaN(x) ||
                !ColumnYRetriever.TryGetValue(row, out var y) || float.IsNaN(y)) return false;

            var barcodeRetriever = Table.AllColumns.FirstOrDefault(column => string.Equals("zensaro-plate-barcode", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase))?.GetStringValueRetriever();

            if (barcodeRetriever == null) return true;
            return barcodeRetriever.TryGetValue(row, out var barcode) && !string.IsNullOrWhiteSpace(barcode) && string.Equals(Title, barcode, StringComparison.InvariantCultureIgnoreCase);
        }

        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            if (!IsGraphValid)
            {
                rangeX = GraphRange.Default;
                rangeY = GraphRange.Default;
                return;
            }

            // X spans 0 to LabelList.Count + 1, e.g. 0 to 6 for five regions.
            rangeX = new GraphRange(0,LabelList.Count + 1);

            var min = double.MaxValue;
            var max = double.MinValue;
            if (ColumnXRetriever != null && ColumnYRetriever != null)
            {
                // Y is taken from every table row with a non-NaN value, not just rows of the
                // current plate.
                foreach (var row in Table.Collection)
                {
                    if (!ColumnYRetriever.TryGetValue(row, out var y)) y = float.NaN;
                    if (!float.IsNaN(y))
                    {
                        if (y < min) min = y;
                        if (y > max) max = y;
                    }
                }
            }

            // If the sentinels are still in place, no row had a usable Y value.
            if (Utils.IsMinOrMax(min) || Utils.IsMinOrMax(max))
            {
                rangeY = GraphRange.Default;
            }
            else
            {
                // Add a border of 2.5% around the graph on the Y axis
                var diff = (max - min)*0.025;
                // e.g. Y values from 1 to 3 give diff 0.05 and a range of 0.95 to 3.05.
                min -= diff;
                max += diff;
                rangeY = new GraphRange(min, max);
            }

            // Equal Y values leave a zero-width range, which is widened to the bounds v + |v| and
            // v - |v|; e.g. 2 gives 4 and 0, and -2 gives 0 and -4. A value of 0 stays zero-width.
            if (Math.Abs(rangeY.Min - rangeY.Max) < double.Epsilon)
            {
                rangeY = new GraphRange(rangeY.Max + Math.Abs(rangeY.Max), rangeY.Max - Math.Abs(rangeY.Min));
            }
            // Caps to the Y column, rounds to a nice range, then caps again so the last step
            // applied is always the cap.
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
            rangeY = GraphHelper.RoundToNiceRange(rangeY);
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
        }

        /// <summary>
        /// Always reports MegaRegionCNPlot; assignments are ignored.
        /// </summary>
        public override GraphType GraphType
        {
            get => GraphType.MegaRegionCNPlot;
            set {}
        }

        protected override FrameworkElement CreateView()
        {
            return new MegaRegionCNPlotView(_dialogService, _sampleTableVM, this);
        }

        protected override void OnDispose()
        {
            // Detaches the handler so the sample table's event no longer holds a reference to this
            // VM.
            if (_sampleTableVM != null) _sampleTableVM.Collection.SelectionChanged -= SampleTableSelectionChanged;
            base.OnDispose();
        }
    }
}
