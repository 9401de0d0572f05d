/*
 * Builds a whole-genome view of the rows selected in the sample table: saved view settings are
 * read first, then an annotation file reader is opened if the analysis result names a file. Next
 * come the three segment tables (CN gain, CN loss, LOH), then chromosome spans taken from
 * cytobands and segments, and finally the data types and tracks. The order matters because the
 * chromosome spans read the segment tables and the data types and tracks take the chromosome
 * collection. Every location change goes through a WGVLocationNavigator that keeps undo and redo
 * history. The track lists are rebuilt as a whole by LoadTracks whenever the colour mode, sort
 * mode or settings change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.WholeGenomeView;
using AGATHA_ResultViews.WholeGenomeView.Annotation;
using AGATHA_ResultViews.WholeGenomeView.Cytoband;
using AGATHA_ResultViews.WholeGenomeView.Histogram;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;
using AGATHA_ResultViews.WholeGenomeView.Lib.Table;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.WholeGenomeView
{
    /// <summary>
    /// The "Whole Genome View Table" tab: the selected samples' CN and LOH segments along the whole
    /// genome, under histograms of how many samples have a CN gain, CN loss or LOH segment at each
    /// place, the annotation tracks of the JalbeLix genomic annotation file and its cytobands.
    /// The chromosomes are those of the cytobands and of the segments.
    /// </summary>
    public class WholeGenomeViewTabVM : TabVM, IWholeGenomeViewTabVM, ISyncingVM
    {
        /// <summary>
        /// Also used as the caption of the missing-samples message and as the base of the tab name,
        /// which IsSyncing prefixes with "* ".
        /// </summary>
        private const string TabTitle = "Whole Genome View Table";

        // the annotation tables shown as tracks, with the name and extra columns they are read with
        private static readonly (string Table, string NameColumn, string[] OtherColumns)[] AnnotationTables =
        {
            (WGVConstants.NAGA.Refseq, "name2", new[] { "name" }),
            (WGVConstants.NAGA.Ensembl, "name2", new[] { "name" }),
            (WGVConstants.NAGA.OMIMGenes, "name", new[] { "geneSymbol", "max_pheno_map_key" }),
            (WGVConstants.NAGA.OMIMPhenotypes, "name", new[] { "omimPhenoMapKey" }),
            (WGVConstants.NAGA.Dgv, "name", new[] { "gain", "loss" }),
            (WGVConstants.NAGA.SegmentalDuplication, "name", new string[0]),
            (WGVConstants.NAGA.ncRNA, "name", new string[0]),
        };

        /// <summary>
        /// Picked by sample index modulo the array length, so the ninth selected sample (index 8)
        /// gets Blue again, like the first.
        /// </summary>
        private static readonly Color[] SampleColors =
        {
            Colors.Blue, Colors.Red, Colors.Green, Colors.DarkOrange, Colors.Purple, Colors.Teal, Colors.Brown, Colors.DeepPink
        };

        private readonly ITableVM _sampleTable;
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILibraryService _libraryService;
        private readonly ILoggingService _loggingService;
        private readonly IFileService _fileService;
        private readonly Func<IEnumerable<ITabVM>> _getTabs;
        /// <summary>
        /// Holds the current and full location, the minimum location length and the undo/redo
        /// history; every location property and command below delegates to it.
        /// </summary>
        private readonly WGVLocationNavigator _navigator = new WGVLocationNavigator();
        /// <summary>
        /// Filled once in the constructor, in the sample table's selection order; that order sets
        /// each sample's colour and which samples LoadTracks cuts off.
        /// </summary>
        private readonly List<WGVSampleVM> _samples = new List<WGVSampleVM>();
        /// <summary>
        /// The three segment tables in gain, loss, LOH order; handed to every segment track,
        /// scanned for chromosome spans and disposed with the tab.
        /// </summary>
        private readonly List<ITableVM> _segmentTables = new List<ITableVM>();

        /// <summary>
        /// Null until LoadSegmentTables runs, so GetHistogramTable and GetSampleSegments only give
        /// data after that call in the constructor.
        /// </summary>
        private CNDiscoverySegmentsTableVM _cnGainTable;
        private CNDiscoverySegmentsTableVM _cnLossTable;
        private HistogramLOHSegmentsTableVM _lohTable;
        /// <summary>
        /// The track whose context menu is open; ClearContextMenuTrackSelection clears its
        /// selection and resets this to null.
        /// </summary>
        private WGVTrackVM _contextMenuTrack;
        private GridLength _frozenPanelHeight = new GridLength(150);
        private bool _isSyncing;
        /// <summary>
        /// This default is replaced in the constructor by the saved setting, which itself defaults
        /// to 100.
        /// </summary>
        private int _maxNumberOfDisplaySamples = 100;
        private bool _panningEnabled = true;
        private bool _zoomRectEnabled;
        private bool _showChromosomesBackgroundColor = true;
        private bool _showCytobands = true;

        public WholeGenomeViewTabVM(ITableVM sampleTable, IAnalysisResult analysisResult, IDialogService dialogService,
            IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService,
            IFileService fileService, Func<IEnumerable<ITabVM>> getTabs)
            : base(TabTitle)
        {
            _sampleTable = sampleTable;
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            _configurationService = configurationService;
            _libraryService = libraryService;
            _loggingService = loggingService;
            _fileService = fileService;
            _getTabs = getTabs;

            // The handlers are attached only after both properties hold their saved values, so
            // loading them raises no OnViewModeChanged, which would save the settings and call
            // LoadTracks before DataTypes exists.
            ColorModeProperty = new ViewProperty<WGVColorMode>(analysisResult.GetSetting(SettingKeys.WholeGenomeViewColorMode, WGVColorMode.ByDataType));
            SortModeProperty = new ViewProperty<WGVSortMode>(analysisResult.GetSetting(SettingKeys.WholeGenomeViewSortMode, WGVSortMode.BySample));
            _showCytobands = analysisResult.GetSetting(SettingKeys.WholeGenomeViewShowCytobands, true);
            _showChromosomesBackgroundColor = analysisResult.GetSetting(SettingKeys.WholeGenomeViewColorChromosomeBackground, true);
            _maxNumberOfDisplaySamples = analysisResult.GetSetting(SettingKeys.WholeGenomeViewNumberOfDisplaySamples, 100);
            ColorModeProperty.PropertyChanged += OnViewModeChanged;
            SortModeProperty.PropertyChanged += OnViewModeChanged;

            HighlightedRegion = new WGVHighlightedRegionVM();
            SuggestionTextBox = new WGVSuggestionTextBoxVM(this, dialogService);

            UndoLocationCommand = new GenericCommand(UndoLocation, true);
            RedoLocationCommand = new GenericCommand(RedoLocation, true);
            HighlightSelectedRegionCommand = new GenericCommand(HighlightSelectedRegion, true);
            ZoomToSelectedRegionCommand = new GenericCommand(ZoomToSelectedRegion, true);
            ZoomToHighlightedRegionCommand = new GenericCommand(ZoomToHighlightedRegion, true);
            // Bound straight to the highlighted region's own Clear, so clearing needs no handling
            // here.
            ClearHighlightedRegionCommand = new GenericCommand(HighlightedRegion.Clear, true);
            ClearContextMenuTrackSelectionCommand = new GenericCommand(ClearContextMenuTrackSelection, true);
            ConfigCommand = new GenericCommand(OnConfig, true);

            // Without a file name NAGAFileReader stays null: CreateDataTypes then adds no
            // annotation data types, and GetChromosomeLocations takes every span from the
            // segments.
            if (!string.IsNullOrEmpty(analysisResult.NAGAFileName))
            {
                NAGAFileReader = new NAGAFileReader(analysisResult.NAGAFileName);
            }

            // Samples first, because the segment tables load data for the selected sample rows and
            // GetSampleSegments matches segments to these samples by name.
            LoadSamples();
            LoadSegmentTables();

            // GetChromosomeLocations reads _segmentTables and the annotation reader, so it must
            // follow LoadSegmentTables; Chromosomes is then built from this tab after
            // ChromosomesModel is set.
            ChromosomesModel = new ChromosomeCollection(GetChromosomeLocations());
            Chromosomes = new WGVChromosomeCollection(this);
            FullLocation = Chromosomes.WGVFullLocation;
            // Starts on the whole genome without an undo entry, so the first Undo has nothing to
            // go back to.
            _navigator.MoveTo(FullLocation, false);
            CytobandTrack = new WGVCytobandTrackVM(this);

            // Created after Chromosomes because annotation data types are given it; LoadTracks
            // needs DataTypes, and the search box needs Chromosomes to translate the current
            // location.
            DataTypes = CreateDataTypes();
            LoadTracks();
            UpdateSearchTextBoxWithCurrentCoordinates();
        }

        #region Properties

        /// <summary>
        /// Frozen tracks followed by current tracks; LoadTracks replaces all three lists with new
        /// ones instead of changing them, and announces the change.
        /// </summary>
        public List<WGVTrackVM> AllTracks { get; private set; } = new List<WGVTrackVM>();

        public List<WGVTrackVM> CurrentTracks { get; private set; } = new List<WGVTrackVM>();

        public List<WGVTrackVM> FrozenTracks { get; private set; } = new List<WGVTrackVM>();

        public bool HasFrozenTrack => FrozenTracks.Count > 0;

        public List<WGVDataTypeVM> DataTypes { get; }

        public IChromosomeCollection ChromosomesModel { get; set; }

        public IWGVChromosomeCollection Chromosomes { get; }

        public WGVCytobandTrackVM CytobandTrack { get; }

        public INAGAFileReader NAGAFileReader { get; set; }

        public WGVHighlightedRegionVM HighlightedRegion { get; }

        public WGVSuggestionTextBoxVM SuggestionTextBox { get; }

        public ViewProperty<WGVColorMode> ColorModeProperty { get; }

        public ViewProperty<WGVSortMode> SortModeProperty { get; }

        public GenomicLocation CurrentLocation => _navigator.CurrentLocation;

        public GenomicLocation FullLocation
        {
            get => _navigator.FullLocation;
            set
            {
                // Only a different value is stored and announced; MinLocationLength below stores
                // and announces every value.
                if (_navigator.FullLocation == value)
                {
                    return;
                }

                _navigator.FullLocation = value;
                OnPropertyChanged();
            }
        }

        public long MinLocationLength
        {
            get => _navigator.MinLocationLength;
            set
            {
                _navigator.MinLocationLength = value;
                OnPropertyChanged();
            }
        }

        public bool CanUndoLocation => _navigator.CanUndo;

        public bool CanRedoLocation => _navigator.CanRedo;

        public WGVTrackVM ContextMenuTrack
        {
            get => _contextMenuTrack;
            set => SetField(ref _contextMenuTrack, value);
        }

        public GridLength FrozenPanelHeight
        {
            get => _frozenPanelHeight;
            set => SetField(ref _frozenPanelHeight, value);
        }

        /// <summary>
        /// The tab title shows the syncing state, e.g. "* Whole Genome View Table" while syncing.
        /// </summary>
        public bool IsSyncing
        {
            get => _isSyncing;
            set
            {
                if (SetField(ref _isSyncing, value))
                {
                    TabName = (_isSyncing ? "* " : string.Empty) + TabTitle;
                }
            }
        }

        /// <summary>
        /// A change is saved to the analysis result but does not rebuild the tracks; the new cap
        /// takes effect the next time LoadTracks runs.
        /// </summary>
        public int MaxNumberOfDisplaySamples
        {
            get => _maxNumberOfDisplaySamples;
            set
            {
                if (SetField(ref _maxNumberOfDisplaySamples, value))
                {
                    _analysisResult.SetSetting(SettingKeys.WholeGenomeViewNumberOfDisplaySamples, value);
                }
            }
        }

        public bool PanningEnabled
        {
            get => _panningEnabled;
            set
            {
                // panning and the zoom rectangle are two modes of the left mouse button
                if (SetField(ref _panningEnabled, value) && value)
                {
                    ZoomRectEnabled = false;
                }
            }
        }

        /// <summary>
        /// Mirrors PanningEnabled: turning one on turns the other off, and the recursion stops
        /// because each setter only acts on true. Turning one off leaves both off.
        /// </summary>
        public bool ZoomRectEnabled
        {
            get => _zoomRectEnabled;
            set
            {
                if (SetField(ref _zoomRectEnabled, value) && value)
                {
                    PanningEnabled = false;
                }
            }
        }

        /// <summary>
        /// Saved to the analysis result only when the value actually changes; ShowCytobands below
        /// works the same way.
        /// </summary>
        public bool ShowChromosomesBackgroundColor
        {
            get => _showChromosomesBackgroundColor;
            set
            {
                if (SetField(ref _showChromosomesBackgroundColor, value))
                {
                    _analysisResult.SetSetting(SettingKeys.WholeGenomeViewColorChromosomeBackground, value);
                }
            }
        }

        public bool ShowCytobands
        {
            get => _showCytobands;
            set
            {
                if (SetField(ref _showCytobands, value))
                {
                    _analysisResult.SetSetting(SettingKeys.WholeGenomeViewShowCytobands, value);
                }
            }
        }

        #endregion

        #region Commands

        public ICommand UndoLocationCommand { get; }

        public ICommand RedoLocationCommand { get; }

        public ICommand HighlightSelectedRegionCommand { get; }

        public ICommand ZoomToSelectedRegionCommand { get; }

        public ICommand ZoomToHighlightedRegionCommand { get; }

        public ICommand ClearHighlightedRegionCommand { get; }

        public ICommand ClearContextMenuTrackSelectionCommand { get; }

        /// <summary>
        /// Shows the tab's settings (WGVTabConfigVM) in a dialog and applies them on OK.
        /// </summary>
        public ICommand ConfigCommand { get; }

        #endregion

        #region Locations

        /// <summary>
        /// When the navigator reports no move, no property change is raised and the search box is
        /// left alone.
        /// </summary>
        public void UpdateCurrentLocation(GenomicLocation newLocation, bool updateUndoLocation, bool changeSearchTextBox)
        {
            if (!_navigator.MoveTo(newLocation, updateUndoLocation))
            {
                return;
            }

            OnLocationChanged(changeSearchTextBox);
        }

        /// <summary>
        /// Always records an undo entry and never rewrites the search box; AddPadding widens the
        /// target before the move when asked.
        /// </summary>
        public void GoToLocation(GenomicLocation translatedWGVLocation, bool addPadding)
        {
            UpdateCurrentLocation(addPadding ? WGVLocationNavigator.AddPadding(translatedWGVLocation) : translatedWGVLocation, true, false);
        }

        /// <summary>
        /// Records a location without moving to it; only the undo/redo availability is announced.
        /// </summary>
        public void AddToUndoLocation(GenomicLocation location)
        {
            _navigator.AddToUndo(location);
            OnPropertyChanged(nameof(CanUndoLocation), nameof(CanRedoLocation));
        }

        public void ClearRedoUndoLocations()
        {
            _navigator.Clear();
            OnPropertyChanged(nameof(CanUndoLocation), nameof(CanRedoLocation));
        }

        /// <summary>
        /// Undo and Redo rewrite the search box, because the new location did not come from what
        /// the user typed.
        /// </summary>
        public void UndoLocation()
        {
            if (_navigator.Undo())
            {
                OnLocationChanged(true);
            }
        }

        public void RedoLocation()
        {
            if (_navigator.Redo())
            {
                OnLocationChanged(true);
            }
        }

        /// <summary>
        /// Shows the current location as "chrN:start-stop" when it lies on one chromosome, or as
        /// "chrN-chrM" when it spans several.
        /// </summary>
        public void UpdateSearchTextBoxWithCurrentCoordinates()
        {
            // If either end of the location can't be translated to a chromosome position, text
            // stays null and the box is given null.
            var location = CurrentLocation;
            string text = null;
            if (Chromosomes.TranslateWGVPositionToChrPosition(location.Start, out var startKey, out var start) &&
                Chromosomes.TranslateWGVPositionToChrPosition(location.Stop, out var stopKey, out var stop))
            {
                var startChr = Chromosomes.GetChromosome(startKey);
                var stopChr = Chromosomes.GetChromosome(stopKey);
                // Only a location inside one chromosome shows chromosome-relative positions; a
                // span across chromosomes keeps just the two chromosome names and drops the
                // positions.
                text = startKey == stopKey
                    ? GenomicLocation.ToFormattedString(startChr.Shortname, new GenomicLocation(start, stop))
                    : startChr.Name + "-" + stopChr.Name;
            }

            SuggestionTextBox.SetSearchTextWithoutSearch(text);
        }

        /// <summary>
        /// Raises CurrentLocation together with both undo/redo flags, since a move can change
        /// either flag.
        /// </summary>
        private void OnLocationChanged(bool changeSearchTextBox)
        {
            OnPropertyChanged(nameof(CurrentLocation), nameof(CanUndoLocation), nameof(CanRedoLocation));
            if (changeSearchTextBox)
            {
                UpdateSearchTextBoxWithCurrentCoordinates();
            }
        }

        /// <summary>
        /// MouseOverLocation is set by the track, histogram and annotation callbacks below; a
        /// length of zero means nothing is selected, and the command then does nothing.
        /// </summary>
        private void HighlightSelectedRegion()
        {
            if (HighlightedRegion.MouseOverLocation.Length > 0)
            {
                HighlightedRegion.Add(HighlightedRegion.MouseOverLocation);
            }
        }

        private void ZoomToSelectedRegion()
        {
            if (HighlightedRegion.MouseOverLocation.Length > 0)
            {
                UpdateCurrentLocation(HighlightedRegion.MouseOverLocation, true, true);
            }
        }

        /// <summary>
        /// With no highlights the location is left unchanged.
        /// </summary>
        private void ZoomToHighlightedRegion()
        {
            if (HighlightedRegion.Count == 0)
            {
                return;
            }

            var locations = HighlightedRegion.HighlightedLocations;
            // Zooms to the span covering every highlight, gaps included: highlights at 100-200 and
            // 500-600 give 100-600.
            UpdateCurrentLocation(new GenomicLocation(locations.Min(l => l.Start), locations.Max(l => l.Stop)), true, true);
        }

        private void ClearContextMenuTrackSelection()
        {
            (ContextMenuTrack as WGVSelectableTrackVM)?.ClearSelection();
            ContextMenuTrack = null;
        }

        /// <summary>
        /// The dialog edits copies of the data types; OK (which the dialog accepts once the view's
        /// WGVTabConfigVM.Validate passes) writes them back with ApplySettings, which reloads the
        /// tracks, and the data types' settings are saved in the batch as WGVDataTypeVM.OnConfig
        /// saves them.
        /// </summary>
        private void OnConfig()
        {
            // The using block disposes the config VM whether the dialog ends with OK or Cancel.
            using (var config = new WGVTabConfigVM(this))
            {
                var view = new WGVTabConfigView { VM = config };
                if (_dialogService.ShowDialog("Whole Genome View Settings", view, DialogButtons.OKCancel, 500, 600, true, true, false))
                {
                    config.ApplySettings(this);
                    // Saved after ApplySettings, so the values written back by the dialog are the
                    // ones stored.
                    foreach (var dataType in DataTypes)
                    {
                        dataType.SaveSettings();
                    }
                }
            }
        }

        #endregion

        #region Tracks

        /// <summary>
        /// Builds the tracks of the visible data types: histogram and annotation tracks in the
        /// frozen panel, then for each sample its name and its segment tracks.
        /// </summary>
        public void LoadTracks()
        {
            // Annotation tracks are not disposed here because they are taken back from
            // annotationDataType.Track below; disposing them would put disposed tracks back into
            // the view.
            foreach (var track in AllTracks.Where(t => !(t is WGVTrackVM_Annotation)))
            {
                track.Dispose();
            }

            var frozenTracks = new List<WGVTrackVM>();
            var currentTracks = new List<WGVTrackVM>();
            // Hidden data types get no track; the rest are placed by DisplayIndex, which also sets
            // the order of each sample's segment tracks.
            var visibleDataTypes = DataTypes.Where(d => d.IsVisible).OrderBy(d => d.DisplayIndex).ToList();

            foreach (var dataType in visibleDataTypes)
            {
                // Segment data types leave track null here; they get one track per sample in the
                // loop below.
                WGVTrackVM track = null;
                if (dataType is WGVDataTypeVM_Histogram histogramDataType)
                {
                    track = new WGVTrackVM_Histogram(dataType.DataTypeName, _sampleTable, GetHistogramTable(dataType.DataTypeName),
                        Chromosomes, histogramDataType, OnTrackRegionSelected, OnHistogramSegmentSelected);
                }
                else if (dataType is WGVDataTypeVM_Annotation annotationDataType)
                {
                    track = annotationDataType.Track;
                }

                if (track != null)
                {
                    (dataType.IsFrozen ? frozenTracks : currentTracks).Add(track);
                }
            }

            // With 150 selected samples and a cap of 100, only the first 100 get tracks, and an
            // info track reads "Only the first 100 of the 150 selected samples are shown."
            foreach (var sample in _samples.Take(MaxNumberOfDisplaySamples))
            {
                // Each sample's name track comes before its segment tracks; a frozen segment data
                // type still puts every sample's track into the frozen panel.
                currentTracks.Add(new WGVSampleNameTrackVM(sample));
                foreach (var dataType in visibleDataTypes.OfType<WGVDataTypeVM_Segment>())
                {
                    var track = new WGVTrackVM_Segment(dataType.DisplayName, sample, dataType, ColorModeProperty, SortModeProperty,
                        Chromosomes, OnTrackRegionSelected, OnSegmentSelected, _segmentTables);
                    track.Segments.AddRange(GetSampleSegments(sample.SampleName, dataType));
                    // HasData is false for a sample with no segment of this type in the loaded
                    // tables.
                    track.HasData = track.Segments.Count > 0;
                    (dataType.IsFrozen ? frozenTracks : currentTracks).Add(track);
                }
            }

            if (_samples.Count > MaxNumberOfDisplaySamples)
            {
                currentTracks.Add(new WGVInfoTrackVM($"Only the first {MaxNumberOfDisplaySamples} of the {_samples.Count} selected samples are shown."));
            }

            // Only the current tracks are sorted; frozen tracks keep the DisplayIndex order.
            WGVTrackSorter.SortTracks(currentTracks, SortModeProperty.Property);

            // HasFrozenTrack is announced too, because it is derived from FrozenTracks.
            FrozenTracks = frozenTracks;
            CurrentTracks = currentTracks;
            AllTracks = frozenTracks.Concat(currentTracks).ToList();
            OnPropertyChanged(nameof(FrozenTracks), nameof(CurrentTracks), nameof(AllTracks), nameof(HasFrozenTrack));
        }

        /// <summary>
        /// Both modes are saved whichever one changed, then every track is rebuilt with the new
        /// mode.
        /// </summary>
        private void OnViewModeChanged()
        {
            _analysisResult.SetSetting(SettingKeys.WholeGenomeViewColorMode, ColorModeProperty.Property);
            _analysisResult.SetSetting(SettingKeys.WholeGenomeViewSortMode, SortModeProperty.Property);
            LoadTracks();
        }

        private List<WGVDataTypeVM> CreateDataTypes()
        {
            // Three histogram and two segment data types are always present; each setting key is
            // the shared prefix plus the data type's name, so each data type keeps its own
            // settings.
            var dataTypes = new List<WGVDataTypeVM>
            {
                CreateHistogramDataType(WGVConstants.Histogram.CN_Gain),
                CreateHistogramDataType(WGVConstants.Histogram.CN_Loss),
                CreateHistogramDataType(WGVConstants.Histogram.LOH),
                new WGVDataTypeVM_Segment(_analysisResult, _dialogService, SettingKeys.WholeGenomeViewDataTypeConfig + WGVConstants.Segments.CN_Segment,
                    WGVSegmentType.CN, WGVConstants.Segments.CN_Segment),
                new WGVDataTypeVM_Segment(_analysisResult, _dialogService, SettingKeys.WholeGenomeViewDataTypeConfig + WGVConstants.Segments.LOH_Segment,
                    WGVSegmentType.LOH, WGVConstants.Segments.LOH_Segment)
            };

            if (NAGAFileReader != null)
            {
                var tableNames = NAGAFileReader.GetAllTableNames();
                // Annotation data types are added only for tables the file contains, in the order
                // of AnnotationTables.
                foreach (var annotation in AnnotationTables.Where(a => tableNames.Contains(a.Table)))
                {
                    // Every annotation table is read with the same coordinate and chromosome
                    // column names; only the name column and extra columns differ.
                    var tableInfo = new AnnotationTableInfo(annotation.Table, "chromStart", "chromEnd", "chrom") { NameCol = annotation.NameColumn };
                    foreach (var column in annotation.OtherColumns)
                    {
                        tableInfo.OtherCols.Add(column);
                    }

                    dataTypes.Add(new WGVDataTypeVM_Annotation(_analysisResult, _dialogService, SettingKeys.WholeGenomeViewDataTypeConfig + annotation.Table,
                        ColorModeProperty, Chromosomes, NAGAFileReader, tableInfo, GetAnnotationColorRetriever(annotation.Table),
                        OnTrackRegionSelected, OnAnnotationSelected));
                }
            }

            return dataTypes;
        }

        private WGVDataTypeVM_Histogram CreateHistogramDataType(string dataTypeName)
        {
            return new WGVDataTypeVM_Histogram(_analysisResult, _dialogService, SettingKeys.WholeGenomeViewDataTypeConfig + dataTypeName, dataTypeName);
        }

        /// <summary>
        /// Tables without a special colouring get null.
        /// </summary>
        private static IWGVAnnotationColorRetriever GetAnnotationColorRetriever(string tableName)
        {
            switch (tableName)
            {
                case WGVConstants.NAGA.Dgv:
                    return new DGVColorRetriever();
                case WGVConstants.NAGA.OMIMGenes:
                    return new OMIMGeneColorRetriever();
                case WGVConstants.NAGA.OMIMPhenotypes:
                    return new OMIMPhenotypeColorRetriever();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Any name other than the two CN ones, LOH included, returns the LOH table.
        /// </summary>
        private ITableVM GetHistogramTable(string dataTypeName)
        {
            switch (dataTypeName)
            {
                case WGVConstants.Histogram.CN_Gain:
                    return _cnGainTable;
                case WGVConstants.Histogram.CN_Loss:
                    return _cnLossTable;
                default:
                    return _lohTable;
            }
        }

        /// <summary>
        /// The segments of one sample for a segment track: gains and losses (drawn in the second
        /// colour) for the CN track, LOH segments for the LOH track.
        /// </summary>
        private IEnumerable<WGVSegment> GetSampleSegments(string sampleName, WGVDataTypeVM_Segment dataType)
        {
            // A CN track merges the gain and loss tables; the value read for a segment comes from
            // the "State" column for CN and from the "LOH" column for LOH.
            var tables = dataType.SegmentType == WGVSegmentType.CN
                ? new ITableVM[] { _cnGainTable, _cnLossTable }
                : new ITableVM[] { _lohTable };
            var segmentStateColumn = dataType.SegmentType == WGVSegmentType.CN ? "State" : "LOH";

            foreach (var table in tables)
            {
                var sampleRetriever = GetRetriever(table, "Sample Filename");
                var chromosomeRetriever = GetRetriever(table, "Chromosome");
                var startRetriever = table.AllColumns.FirstOrDefault(c => c.ColumnKey == "Start Position")?.GetLongValueRetriever();
                var stopRetriever = table.AllColumns.FirstOrDefault(c => c.ColumnKey == "Stop Position")?.GetLongValueRetriever();
                var typeRetriever = GetRetriever(table, "Segment Type");
                var stateRetriever = table.AllColumns.FirstOrDefault(c => c.ColumnKey == segmentStateColumn)?.GetFloatValueRetriever();
                // A table without a sample, chromosome, start or stop column gives no segments;
                // the type and state columns are optional.
                if (sampleRetriever == null || chromosomeRetriever == null || startRetriever == null || stopRetriever == null)
                {
                    continue;
                }

                foreach (var row in table.Collection)
                {
                    // Rows are scanned from table.Collection, while GetChromosomeLocations scans
                    // FullCollection; a row is skipped unless it belongs to this sample and has a
                    // chromosome, start and stop.
                    if (!sampleRetriever.TryGetValue(row, out var rowSample) || rowSample != sampleName ||
                        !chromosomeRetriever.TryGetValue(row, out var chromosome) ||
                        !startRetriever.TryGetValue(row, out var start) || !stopRetriever.TryGetValue(row, out var stop))
                    {
                        continue;
                    }

                    // Without a type column the type stays null and the segment is not drawn as a
                    // loss; without a state column the value stays NaN.
                    string segmentType = null;
                    typeRetriever?.TryGetValue(row, out segmentType);
                    float value = float.NaN;
                    stateRetriever?.TryGetValue(row, out value);
                    // The last argument is true only for rows whose type equals the CN loss
                    // constant; these are the segments drawn in the second colour.
                    yield return new WGVSegment(chromosome, new GenomicLocation(start, stop), segmentType, row, table, value,
                        segmentType == WGVConstants.SegmentTypes.CNLoss);
                }
            }
        }

        /// <summary>
        /// Returns null when the table has no column with that key; callers treat null as a missing
        /// column.
        /// </summary>
        private static IValueRetriever<string> GetRetriever(ITableVM table, string columnKey)
        {
            return table.AllColumns.FirstOrDefault(c => c.ColumnKey == columnKey)?.GetStringValueRetriever();
        }

        /// <summary>
        /// Any region picked on a track becomes the mouse-over location that the highlight and zoom
        /// commands act on.
        /// </summary>
        private void OnTrackRegionSelected(object track, GenomicLocation region)
        {
            HighlightedRegion.MouseOverLocation = region;
        }

        /// <summary>
        /// Picking a segment selects its source row in the table it was read from; segments without
        /// a table or row are ignored.
        /// </summary>
        private void OnSegmentSelected(object track, WGVSegment segment)
        {
            if (segment?.Table != null && segment.SegmentRow != null)
            {
                segment.Table.Collection.SetSelection(segment.SegmentRow);
            }
        }

        /// <summary>
        /// A histogram or annotation pick only sets the mouse-over location to its genome-wide
        /// position; null is ignored.
        /// </summary>
        private void OnHistogramSegmentSelected(object track, HistogramSegment segment)
        {
            if (segment != null)
            {
                HighlightedRegion.MouseOverLocation = segment.WGVLocation;
            }
        }

        private void OnAnnotationSelected(object track, WGVAnnotation annotation)
        {
            if (annotation != null)
            {
                HighlightedRegion.MouseOverLocation = annotation.WGVLocation;
            }
        }

        #endregion

        #region Loading

        private void LoadSamples()
        {
            var index = 0;
            // The running index sets both the sample's colour and the index stored with it.
            foreach (var row in _sampleTable.Collection.SelectedRows)
            {
                _samples.Add(new WGVSampleVM(row, SampleColors[index % SampleColors.Length], index));
                index++;
            }
        }

        /// <summary>
        /// Reads the CN gain, CN loss and LOH segments of the selected samples from the CN data
        /// file (CNData\AxiomHMM.cnv.a5); a sample without segments is reported once.
        /// </summary>
        private void LoadSegmentTables()
        {
            // This flag is captured by the local function shared by all three tables, so the
            // message appears at most once for the tab, however many tables report missing
            // samples.
            var missingSamplesReported = false;
            void ReportMissingSamples()
            {
                if (!missingSamplesReported)
                {
                    missingSamplesReported = true;
                    _dialogService.ShowMessage("Data for some of the requested samples is not available and was not loaded.", TabTitle, DialogButtons.Ok, false);
                }
            }

            // Each table gets its reader from Bootstrapper; the gain and loss tables share one
            // class and differ only in the reader.
            _cnGainTable = new HistogramCNSegmentsTableVM(_sampleTable, _analysisResult, _dialogService, _configurationService, _libraryService,
                Bootstrapper.Resolve<IHistogramCNGainSegmentsTableReader>(), ReportMissingSamples);
            _cnLossTable = new HistogramCNSegmentsTableVM(_sampleTable, _analysisResult, _dialogService, _configurationService, _libraryService,
                Bootstrapper.Resolve<IHistogramCNLossSegmentsTableReader>(), ReportMissingSamples);
            _lohTable = new HistogramLOHSegmentsTableVM(_sampleTable, _analysisResult, _dialogService, _configurationService, _libraryService,
                Bootstrapper.Resolve<IHistogramLOHSegmentsTableReader>(), ReportMissingSamples);

            foreach (var table in new TableVM[] { _cnGainTable, _cnLossTable, _lohTable })
            {
                // Each table is initialized before it is added to _segmentTables, so
                // GetChromosomeLocations and the tracks only see loaded tables.
                table.Initialize(false);
                _segmentTables.Add(table);
            }
        }

        /// <summary>
        /// The span of each chromosome: that of its cytobands, or of its segments when the genomic
        /// annotation file has none for it.
        /// </summary>
        private Dictionary<string, GenomicLocation> GetChromosomeLocations()
        {
            var locations = new Dictionary<string, GenomicLocation>();
            // Grows a chromosome's span to cover a new interval: cytobands 0-2300000 and
            // 2300000-5400000 on one chromosome give 0-5400000. Names with an empty shortname are
            // dropped.
            void Extend(string chrName, long start, long stop)
            {
                var shortname = ChromosomeCollection.GetShortname(chrName);
                if (string.IsNullOrEmpty(shortname))
                {
                    return;
                }

                locations[shortname] = locations.TryGetValue(shortname, out var location)
                    ? new GenomicLocation(Math.Min(location.Start, start), Math.Max(location.Stop, stop))
                    : new GenomicLocation(start, stop);
            }

            if (NAGAFileReader != null)
            {
                foreach (var cytoband in NAGAFileReader.GetCytobands())
                {
                    Extend(cytoband.ChrName, cytoband.Start, cytoband.Stop);
                }
            }

            // A snapshot of the chromosomes found in the cytobands, so segments only extend
            // chromosomes without cytobands; such a chromosome spans from its smallest segment
            // start to its largest segment stop.
            var fromCytobands = new HashSet<string>(locations.Keys);
            foreach (var table in _segmentTables)
            {
                var chromosomeRetriever = GetRetriever(table, "Chromosome");
                var startRetriever = table.AllColumns.FirstOrDefault(c => c.ColumnKey == "Start Position")?.GetLongValueRetriever();
                var stopRetriever = table.AllColumns.FirstOrDefault(c => c.ColumnKey == "Stop Position")?.GetLongValueRetriever();
                // A table missing the chromosome, start or stop column adds no spans.
                if (chromosomeRetriever == null || startRetriever == null || stopRetriever == null)
                {
                    continue;
                }

                // FullCollection is scanned here, so every loaded row can add a chromosome span.
                foreach (var row in table.FullCollection)
                {
                    if (chromosomeRetriever.TryGetValue(row, out var chromosome) && !fromCytobands.Contains(ChromosomeCollection.GetShortname(chromosome)) &&
                        startRetriever.TryGetValue(row, out var start) && stopRetriever.TryGetValue(row, out var stop))
                    {
                        Extend(chromosome, start, stop);
                    }
                }
            }

            return locations;
        }

        #endregion

        protected override FrameworkElement CreateView()
        {
            // The view gets this VM as its DataContext, so its bindings read the properties above.
            return new WholeGenomeViewTabView(_dialogService) { DataContext = this };
        }

        protected override void OnDispose()
        {
            // The handlers are removed first so nothing can rebuild the tracks while they are
            // being disposed.
            ColorModeProperty.PropertyChanged -= OnViewModeChanged;
            SortModeProperty.PropertyChanged -= OnViewModeChanged;
            foreach (var track in AllTracks)
            {
                track.Dispose();
            }

            foreach (var dataType in DataTypes)
            {
                dataType.Dispose();
            }

            // Only the segment tables that implement IDisposable are disposed.
            foreach (var table in _segmentTables.OfType<IDisposable>())
            {
                table.Dispose();
            }

            base.OnDispose();
        }

        /// <summary>
        /// Segment table of the CN gain or loss histogram; samples without segments are reported by
        /// the tab, once for all tables.
        /// </summary>
        private class HistogramCNSegmentsTableVM : CNDiscoverySegmentsTableVM
        {
            /// <summary>
            /// The tab's shared report callback; null leaves missing samples unreported.
            /// </summary>
            private readonly Action _missingSamples;

            public HistogramCNSegmentsTableVM(ITableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService,
                IConfigurationService configurationService, ILibraryService libraryService, DataAccess.Interfaces.ICNDiscoverySegmentsTableReader reader, Action missingSamples)
                : base(sampleTableVM, analysisResult, dialogService, configurationService, libraryService, reader)
            {
                _missingSamples = missingSamples;
            }

            /// <summary>
            /// Replaces the base class's own message with the shared callback; the reader and
            /// sample names are not used.
            /// </summary>
            protected override void ShowMessageOnFailedSamples(DataAccess.Interfaces.ICNDiscoverySegmentsTableReader reader, IReadOnlyList<string> sampleNamesForLoad)
            {
                _missingSamples?.Invoke();
            }
        }
    }
}
