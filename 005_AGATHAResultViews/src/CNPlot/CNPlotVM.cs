/*
 * Plots the copy-number calls of one CN region per sample on a threshold graph, using the results
 * table for region, state, sample and axis values and a separate samples table for sample rows,
 * filtering and selection. The constructor looks up the region, state and sample columns, collects
 * the distinct regions and picks the first one. It then calls UpdateDataSource, which builds or
 * reuses the cached CNCallsData list for the selected region and hands it to SetDataSource.
 * SetDataSource turns the list into graph points, axis ranges, ticks and a reset threshold.
 * Changing the region, colour or shape, a selection change in the samples table, and the
 * reference-normal commands all rebuild the plot through UpdateDataSource, while a change to the
 * samples collection first empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.CNPlot.Rendering;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ResultsPlot;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Thresholds;
using AGATHA_Resources;
using Zensaro.Data.Hdf5;
using System.Data;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNPlotVM : ThresholdGraphTabVM
    {
        private readonly IViewFactory _viewFactory;
        private readonly ITableVM _samplesTable;
        private readonly ColumnVM _cnRegionColumn;
        private readonly ColumnVM _cnStateColumn;
        private readonly ColumnVM _sampleIdColumn;
        /// <summary>
        /// Optional per-sample, per-region table of reference-normal flags; when it is null no
        /// flags are read, the calls keep plain table order and HasReferenceNormals is false.
        /// </summary>
        private readonly SimpleTable _referenceNormal;
        private IEnumerable<String> _plateBarcodes;
        private IEnumerable<String> _regions;
        private IEnumerable<double> _valueTicks;
        private IGraphPointsSource _points;
        private string _title;
        private string _selectedRegion;
        private bool _hasPoints;
        private bool _isPointsSelected;
        public IEnumerable<string> PlateBarcodes
        {
            get => _plateBarcodes;
            private set
            {
                if (ReferenceEquals(_plateBarcodes, value))
                {
                    return;
                }
                _plateBarcodes = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<string> Regions
        {
            get => _regions;
            private set
            {
                if (_regions == value)
                {
                    return;
                }
                _regions = value;
                OnPropertyChanged();
            }
        }

        public string SelectedRegion
        {
            get => _selectedRegion;
            set
            {
                if (value == _selectedRegion)
                {
                    return;
                }
                // The field must change before UpdateDataSource runs, because that method uses
                // SelectedRegion as the cache key and as the row filter.
                _selectedRegion = value;
                OnPropertyChanged();
                UpdateDataSource(); //recalculate CNCalls values for the analysis
                ThresholdLineRatio = 0; //reseting threshold
                OnPropertyChanged(nameof(ThresholdLineRatio));
            }
        }

        public IEnumerable<double> ValueTicks
        {
            get => _valueTicks;
            set
            {
                if (value == _valueTicks)
                {
                    return;
                }
                _valueTicks = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<string> ReferenceNormals { get; set; }
        public ICommand ChangeReferenceNormal { get; set; }
        public ICommand RevertReferenceNormal { get; set; }

        public IGraphPointsSource Points
        {
            get => _points;
            set
            {
                if (Equals(value, _points))
                {
                    return;
                }
                _points = value;
                // HasPoints is derived here, so it stays false for a null source or one with no
                // points.
                HasPoints = _points?.Any() == true;
                OnPropertyChanged();
            }
        }

        public bool HasPoints
        {
            get => _hasPoints;
            set
            {
                if (value == _hasPoints)
                {
                    return;
                }
                _hasPoints = value;
                OnPropertyChanged();
            }
        }

        public bool HasReferenceNormals => _referenceNormal is not null;

        public GraphRange AutoValuesRange
        {
            get => _autoRangeY;
            set
            {
                if (value.Equals(_autoRangeY))
                {
                    return;
                }
                _autoRangeY = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RangeY));
            }
        }

        public GraphRange ManualValuesRange
        {
            get => _customRangeY;
            set
            {
                // The incoming range is normalized before the comparison, so a zero-length range
                // that widens to the stored one raises no notification.
                var newRange = ExtendIfZeroLength(value);
                if (_customRangeY.Equals(newRange))
                {
                    return;
                }
                _customRangeY = newRange;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RangeY));
            }
        }

        public ICommand SetScaleCommand { get; set; }

        public ICommand CopySelectedIds { get; set; }

        public SelectionManager SelectionManager { get; set; }

        /// <summary>
        /// An empty range becomes -1..1, and a range shorter than 0.0001 is padded by 0.002 on each
        /// side: for example 2..2 becomes 1.998..2.002, so the axis never has zero height.
        /// </summary>
        private static GraphRange ExtendIfZeroLength(GraphRange value)
        {
            if (value.IsEmpty)
            {
                return new GraphRange(-1, 1);
            }

            if (value.Length >= 0.0001)
            {
                return value;
            }
            return new GraphRange(value.Min - 0.002, value.Max + 0.002);
        }

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<SamplesSelectionEventArgs> SamplesSelected;
        public event EventHandler TabClosed;

        public bool IsPointsSelected
        {
            get => _isPointsSelected;
            set
            {
                if (value == _isPointsSelected)
                {
                    return;
                }
                _isPointsSelected = value;
                OnPropertyChanged();
            }
        }

        public override GraphType GraphType
        {
            get => GraphType.CNPlot;
            // The graph type is fixed, so assignments are ignored.
            set { }
        }

        /// <summary>
        /// Cache of prepared calls per region name, so switching back to a region reuses its
        /// CNCallsData objects and any reference-normal edits made on them.
        /// </summary>
        private Dictionary<string, List<CNCallsData>> regionsData = new Dictionary<string, List<CNCallsData>>();

        public CNPlotVM(IViewFactory viewFactory, ITableVM samplesTable, ITableVM table,
            SimpleTable referenceNormal, ColumnVM columnX, ColumnVM columnY, ShapePickerVM shapePicker, ColorPickerVM colorPicker)
            : base("CN Region Plot", table, columnX, columnY, shapePicker, colorPicker, isDefault: false)
        {
            _viewFactory = viewFactory;
            _plateBarcodes = Enumerable.Empty<string>();
            _samplesTable = samplesTable;
            _referenceNormal= referenceNormal;
            AutoScale = true;
            // Single throws unless exactly one column has each key, so the results table must
            // contain CN_Region, CN_State and cel_files.
            _cnRegionColumn = Table.AllColumns.Single(c => c.ColumnKey == "CN_Region");
            _cnStateColumn = Table.AllColumns.Single(c => c.ColumnKey == "CN_State");
            _sampleIdColumn = Table.AllColumns.Single(c => c.ColumnKey == "cel_files");
            // The chosen option is passed to ChangeReferenceNormals, where only "Yes" counts as
            // true.
            ReferenceNormals = new string[] { "Yes", "No"};
            ChangeReferenceNormal = new GenericCommand<string>(ChangeReferenceNormals);
            RevertReferenceNormal = new GenericCommand(RevertReferenceNormals);
            SetRegions();
            // The field is set directly to skip the setter's threshold reset; the explicit
            // UpdateDataSource call below builds the first plot. A table with no region values
            // leaves this null.
            _selectedRegion = Regions.FirstOrDefault();
            UpdateDataSource();
            // These handlers are removed again in OnTabClosed.
            _samplesTable.Collection.SelectionChanged += Samples_SelectionChanged;
            _samplesTable.Collection.CollectionChanged += Samples_CollectionChanged;
        }

        private void RevertReferenceNormals()
        {
            // Only the calls behind currently selected points are restored to the flag read from
            // the reference table.
            foreach(var sampleCNcall in Points.Where(val => val.IsSelected).Select(val => (CNCallsData)val.Tag).ToList()) //ToList prevents error
            {
                sampleCNcall.ReferenceNormal = sampleCNcall.ReferenceNormalOriginal;
            }

            UpdateDataSource();
        }

        private void ChangeReferenceNormals(String r)
        {
            // Any value other than "Yes", including null, clears the flag on the selected calls.
            bool referenceNormal = r == "Yes";
            foreach (var sampleCNcall in Points.Where(val => val.IsSelected).Select(val => (CNCallsData)val.Tag).ToList()) //ToList prevents error
            {
                sampleCNcall.ReferenceNormal = referenceNormal; 
            }

            UpdateDataSource();
        }

        /// <summary>
        /// This constructor leaves the tables, columns and samples table unset and subscribes to
        /// nothing.
        /// </summary>
        public CNPlotVM(IViewFactory viewFactory, ShapePickerVM shapePicker, ColorPickerVM colorPicker)
            : base("CN Region Plot", null, null, null, shapePicker, colorPicker, isDefault: false)
        {
            _viewFactory = viewFactory;
            _plateBarcodes = Enumerable.Empty<string>();
            AutoScale = true;
        }

        public CNPlotVM(IViewFactory viewFactory)
            : this(viewFactory, null, null)
        {
        }

        public IEnumerable<CNCallsData> GetCNCallsData()
        {
            // Flattens only the regions prepared since the cache was last cleared, not every
            // region in the table.
            return regionsData.SelectMany(val => val.Value);
        }

        void SetRegions()
        {
            // Each row that yields a region value adds it once, because a HashSet drops
            // duplicates.
            var retriver = _cnRegionColumn.GetStringValueRetriever();
            HashSet<string> regions = new HashSet<string>();

            foreach (RowVM r in Table.FullCollection)
            {
                if (retriver.TryGetValue(r, out string reg))
                {
                    regions.Add(reg);
                }
            }
            Regions = regions;
        }

        void SetDataSource(IEnumerable<CNCallsData> itemsSource, IGraphPointColorProvider colorProvider)
        {
            // The converter is the point source, and it also provides the barcodes and the
            // automatic Y range.
            var converter = new CNCallsDataToGraphPointConverter(
                itemsSource, colorProvider, ShapePicker?.ShapeManager, SelectionManager);
            PlateBarcodes = converter.Barcodes;
            // AutoValuesRange is assigned before RangeY is read, so the converter, the axis range
            // and the ticks all see the range after this update.
            AutoValuesRange = ExtendIfZeroLength(converter.CalculateAutoRangeY());
            converter.RangeY = RangeY;
            SetRange(GraphRange.Default, RangeY, AutoScale);
            ValueTicks = CalculateTicks();
            Points = converter;
            // Runs after Points is assigned, because the flag is computed from the new points.
            UpdateIsPointsSelectedFlag();
            // Every rebuild resets the threshold line to the current Y range with a ratio of 0.
            ThresholdLineSetting = new Tuple<GraphRange, double>(RangeY, 0);
        }

        public void UpdateDataSource()
        {
            // Nothing is plotted or cached while the results table has no rows.
            if (Table.FullCollection.Length == 0)
            {
                return;
            }
            Title = string.IsNullOrEmpty(SelectedRegion) ? "No CN region selected" : SelectedRegion;
            List<CNCallsData> sampleCNCalls;
            // On a cache miss the list is prepared and already ordered; on a hit it is sorted
            // again, because the reference-normal commands may have changed flags on the cached
            // objects. The sorted copy is not stored back.
            if (!regionsData.TryGetValue(SelectedRegion, out sampleCNCalls))
            {
                sampleCNCalls = PrepareCNCallsData();                
                regionsData[SelectedRegion] = sampleCNCalls;
            }
            else if (_referenceNormal is not null)
                sampleCNCalls = sampleCNCalls.OrderBy(val => val.ReferenceNormal).ToList(); //orders reference normals after the other samples

            // When the samples table shows filtered rows only and at least one column has a
            // filter, only calls whose SampleId matches a visible sample row are kept, in the
            // order of that collection.
            if (_samplesTable.ShowFilteredOnly && _samplesTable.AllColumns.Any(c => c.FilterCount > 0))
            {
                sampleCNCalls = _samplesTable.Collection.Join(sampleCNCalls, val => val.ID, val => val.SampleId,
                    (row, cnrow) => cnrow).ToList();
            }

            ((CNPlotColorPickerVM)ColorPicker).RegionUpdated(sampleCNCalls);
            ((CNPlotShapePickerVM)ShapePicker).RegionUpdated(sampleCNCalls);

            IGraphPointColorProvider colorProvider2;

            if (ColorPicker?.ColorManager is not null)
            {
                var colorProvider = new CNCallsColorProvider(ColorPicker.ColorManager);

                colorProvider2 = colorProvider;
            }
            else
            {
                var colorProvider = new DefaultGraphPointColorProvider();
                colorProvider2 = colorProvider;
            }
            // The base colour provider is wrapped unless the samples table shows filtered rows
            // only; in that case it is used directly.
            var sampleIDInGraph = new CNCallsSampleFilterBasedColorProvider(colorProvider2);
            IGraphPointColorProvider graphPointColorProvider = sampleIDInGraph;
            if (_samplesTable.ShowFilteredOnly)
            {
                graphPointColorProvider = colorProvider2;
            }
            SetDataSource(sampleCNCalls, graphPointColorProvider);
        }

        private List<CNCallsData> PrepareCNCallsData()
        {
            List<CNCallsData> sampleCNCalls = new List<CNCallsData>();

            var retrieverState = _cnStateColumn.GetStringValueRetriever();
            var retrieverY = ColumnY.GetFloatValueRetriever();
            var retrieverX = ColumnX.GetStringValueRetriever();
            var retrieverSample = _sampleIdColumn.GetStringValueRetriever();
            int sampleIDColumn = 0, regionColumn = 0, normcnColumn = 0, originalnormcnColumn = 0;
            if (_referenceNormal is not null)
            {
                sampleIDColumn = _referenceNormal.Columns.IndexOf("cel_files");
                regionColumn = _referenceNormal.Columns.IndexOf("CN_Region");
                normcnColumn = _referenceNormal.Columns.IndexOf("normal_cn");
                originalnormcnColumn = _referenceNormal.Columns.IndexOf("normal_cn.original");
            }

            foreach (var row in GetRegionRows())
            {
                var sampleId = GetValue(row, retrieverSample);
                // Every call is tagged with its samples-table row, which SetSelectedPoints later
                // uses to report the selection back.
                var testRow = _samplesTable.FullCollection.FirstOrDefault(val => val.ID == sampleId);

                if (testRow is not null) //filters out samples outliers
                {
                    CNCallsData data = new CNCallsData(
                        GetValue(row, retrieverState),
                        GetValue(row, retrieverY),
                        GetValue(row, retrieverX),
                        sampleId)
                    { Tag = testRow };

                    if (_referenceNormal is not null)
                    {
                        var x = 0;
                        object[] normalROW = null;
                        // Linear search for the first reference row whose cel_files and CN_Region
                        // cells equal the sample ID and the selected region; a null cell never
                        // matches.
                        foreach (var referenceRow in (List<object[]>)_referenceNormal.Rows)
                        {
                            
                            if (referenceRow[sampleIDColumn]?.Equals(sampleId) is not null && (bool)referenceRow[sampleIDColumn]?.Equals(sampleId))
                            {
                                if (referenceRow[regionColumn]?.Equals(SelectedRegion) is not null && (bool)referenceRow[regionColumn]?.Equals(SelectedRegion))
                                {
                                    normalROW = referenceRow;
                                    break;
                                }
                            }
                            // x counts the rows skipped, so when a match breaks the loop it equals
                            // the matched row's index: a match on the third row gives 2.
                            x++;
                        }
                        
                        if (normalROW is not null)
                        {                                                        
                            // The current and the original flag are both stored, so
                            // RevertReferenceNormals can restore the original later.
                            data.ReferenceNormal = Convert.ToBoolean(normalROW[normcnColumn]);
                            data.ReferenceNormalOriginal = Convert.ToBoolean(normalROW[originalnormcnColumn]);
                            data.ReferenceNormalRowIndex = x;
                        }                        
                    }
                    sampleCNCalls.Add(data);
                }
            }

            // OrderBy is stable and false sorts before true, so reference normals move to the end
            // and the other calls keep their table order.
            if (_referenceNormal is not null)
                sampleCNCalls = sampleCNCalls.OrderBy(val => val.ReferenceNormal).ToList(); //orders reference normals after the other samples


            return sampleCNCalls;
        }

        private IEnumerable<RowVM> GetRegionRows()
        {
            var rr = _cnRegionColumn.GetStringValueRetriever();
            // Lazy filter: the retriever is read again on every enumeration, and any row without a
            // region value makes GetValue throw.
            return Table.FullCollection.Where(r => GetValue(r, rr) == SelectedRegion);
        }

        private T GetValue<T>(RowVM row, IValueRetriever<T> retriever)
        {
            if (!retriever.TryGetValue(row, out var value))
            {
                // A row missing any needed value stops the whole preparation instead of being
                // skipped.
                throw new Exception("Unable to retrieve value from row");
            }
            return value;
        }

        private IEnumerable<double> CalculateTicks()
        {
            var range = RangeY;
            // Ticks are spread across the current Y range, so they must be computed after
            // SetRange.
            return new UniformTickValuesCalculator().Calculate(range.Min, range.Max, 4);
        }

        protected override FrameworkElement CreateView()
        {
            return _viewFactory.ResolveView(this);
        }

        protected override void OnDispose()
        {
            OnTabClosed();
        }

        public void SetSelectedPoints(IEnumerable<GraphPoint> selectedPoints, bool addToSelection)
        {
            // Each point's tag is a CNCallsData whose own tag is the samples-table row set in
            // PrepareCNCallsData.
            var rows = selectedPoints.Select(point => (RowVM)((CNCallsData)point.Tag).Tag);
            UpdateIsPointsSelectedFlag();
            OnSamplesSelected(new SamplesSelectionEventArgs(rows, addToSelection));
        }

        protected virtual void OnSamplesSelected(SamplesSelectionEventArgs e)
        {
            SamplesSelected?.Invoke(this, e);
        }

        protected override void OnColorChanged()
        {
            base.OnColorChanged();
            // Colour and shape changes rebuild the points, so the pickers and providers see the
            // current region's calls.
            UpdateDataSource();
        }

        protected override void OnShapeChanged()
        {
            base.OnShapeChanged();
            UpdateDataSource();
        }

        private void UpdateIsPointsSelectedFlag()
        {
            // Throws if Points is null, so it is only called after a data source has been set.
            IsPointsSelected = Points.Any(p => p.IsSelected);
        }

        private void Samples_SelectionChanged(object sender, EventArgs e)
        {
            UpdateDataSource();
        }

        private void Samples_CollectionChanged(object sender, EventArgs e)
        {
            // Changes to the samples collection can change which samples pass the outlier check,
            // so the cached lists are dropped before rebuilding.
            regionsData.Clear();
            UpdateDataSource();
        }

        protected virtual void OnTabClosed()
        {
            // The short constructors leave the samples table null, so there is nothing to
            // unsubscribe then.
            if (_samplesTable is not null)
            {
                _samplesTable.Collection.SelectionChanged -= Samples_SelectionChanged;
                _samplesTable.Collection.CollectionChanged -= Samples_CollectionChanged;
            }
            TabClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
