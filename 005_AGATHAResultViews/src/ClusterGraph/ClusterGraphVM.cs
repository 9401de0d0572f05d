/*
 * Drives a cluster-graph tab for the SNP selected in a summary table. It turns that SNP's raw
 * allele signals into plotted points for the selected allele pair and graph type, and it lets the
 * user change or revert calls. A summary-table selection change sets CurrentSNP and calls Reload.
 * Reload calls GetSNPDataCollection, which writes the transformed values into each sample's
 * LogRatio and Strength, then refreshes models, pickers, legend and auto-scale and bumps
 * RefreshFlag. GraphType, CurrentSNP, _selectedAllelePair and export mode together decide what
 * Reload builds. ChangeCalls and RevertCalls write through the raw reader, reload and raise
 * CallsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table.SNPSummary;
using DataAccess.Interfaces;
using DataAccess.Services;
using System.Windows;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using System.Windows.Threading;
using AGATHA_Resources;
using System.Text;
using System.Windows.Input;
using AffxMath;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class ClusterGraphVM : GraphTabVM
    {
        /// <summary>
        /// Axis and graph captions used when building labels; they are static mutable fields, so a
        /// change affects every instance.
        /// </summary>
        public static string SignalClusterGraphXAxisLabel = "Signal A";
        public static string SignalClusterGraphYAxisLabel = "Signal B";
        public static string ClusterGraphXAxisLabel = "Contrast";
        public static string ClusterGraphYAxisLabel = "Size";
        public static string Log2GraphXAxisLabel = "Log2 Signal B";
        public static string Log2GraphYAxisLabel = "Log2 Signal A";

        public static string SignalClusterGraphLabel = "Signal";
        public static string ClusterGraphLabel = "Contrast";
        public static string Log2GraphLabel = "Log2 Signal";

        public const string SUPPLEMENTAL_POSTERIOR_DISPLAY_NAME = "Supplemental";
        public const string OTV_POSTERIOR_DISPLAY_NAME = "OTV";

        private readonly IRawDataReader _snpDataReader;
        private readonly IAnalysisResult _analysisResult;
        internal readonly IDialogService _dialogService;
        /// <summary>
        /// Supplies the contrast and size transforms used by the Contrast graph type in
        /// GetSNPDataCollection.
        /// </summary>
        private readonly AxiomTransforms _transformMath = new AxiomTransforms("mva", 2.0f);

        public ITableVM SNPSummaryTable { get; private set; }
        public ITableVM SampleTable => Table;

        private SNPDataCollection _dataCollection;
        public SNPDataCollection DataCollection
        {
            get { return _dataCollection; }
            private set
            {
                _dataCollection = value;
                OnPropertyChanged(nameof(DataCollection));
            }
        }

        private string _currentSNP;
        public string CurrentSNP
        {
            get { return _currentSNP; }
            set
            {
                // SetField returns false when the value is unchanged, so re-selecting the same SNP
                // does not rebuild the display name.
                if (!SetField(ref _currentSNP, value))
                    return;
                UpdateCurrentSNPDisplay();
            }
        }

        private string _currentSNPDisplay;
        public string CurrentSNPDisplay
        {
            get { return _currentSNPDisplay; }
            set { SetField(ref _currentSNPDisplay, value); }
        }

        private ObservableCollection<string> _allelePairs = new ObservableCollection<string>();
        public ObservableCollection<string> AllelePairs
        {
            get { return _allelePairs; }
            set
            {
                _allelePairs = value;
                OnPropertyChanged(nameof(AllelePairs));
            }
        }

        public GraphTypeVM GraphTypeSelect { get; }

        private string _selectedAllelePair;
        public string SelectedAllelePair
        {
            get
            {
                // Lazily falls back to the first available pair when nothing has been chosen yet;
                // stays null while AllelePairs is empty.
                if (_selectedAllelePair == null && _allelePairs.Count > 0)
                    _selectedAllelePair = _allelePairs[0];

                return _selectedAllelePair;
            }
            set
            {
                // Null or empty values are ignored. Any other value reloads the graph even when it
                // equals the current pair.
                if (!String.IsNullOrEmpty(value))
                {
                    _selectedAllelePair = value;
                    OnPropertyChanged(nameof(SelectedAllelePair));
                    Reload();
                }
            }
        }

        private bool _hasChanged;
        public bool HasChanged
        {
            get { return _hasChanged; }
            private set
            {
                if (_hasChanged == value)
                    return;
                _hasChanged = value;
                OnPropertyChanged(nameof(HasChanged));
            }
        }

        private GraphType _graphType;
        public override GraphType GraphType
        {
            get { return _graphType; }
            set
            {
                if (_graphType == value)
                    return;
                // Saves the settings before the type changes, so they are stored under the
                // outgoing graph type's name.
                SaveSettings();

                _graphType = value;

                // Keeps the selector in step with a type set from code; the Single call requires
                // exactly one matching entry in GraphTypes.
                UpdateGraphTypeSelector();

                OnPropertyChanged(nameof(GraphType));
                Reload();
            }
        }

        private void UpdateGraphTypeSelector()
        {
            // Throws if the selector has no entry, or more than one, for the current graph type.
            GraphTypeSelect.SelectedGraphType = GraphTypeSelect.GraphTypes.Single(gt => gt.GraphType == _graphType);
        }

        public IClusterModelsVM ClusterModelsVM { get; }

        public ILibraryService LibraryService { get; }

        /// <summary>
        /// Yields null when no cluster-models view model is present.
        /// </summary>
        public ClusterModelsBuilder PosteriorModelReader => ClusterModelsVM?.PosteriorModelReader;

        private void ApplyDefaultSettings()
        {
            AutoScale = true;
        }

        private void SaveSettings()
        {
            // Settings are grouped under "ClusterGraphSettings" and keyed by the graph type's
            // string, one entry per type.
            string settings = GraphSettings.Serialize(GetGraphSettings());
            _analysisResult.SetSetting(GraphType.ToString(), settings, "ClusterGraphSettings");
        }

        private bool _isClusterGraph;
        public bool IsClusterGraph
        {
            get { return _isClusterGraph; }
            set
            {
                if (_isClusterGraph == value)
                    return;
                _isClusterGraph = value;
                OnPropertyChanged(nameof(IsClusterGraph));
            }
        }

        private bool _isSignalClusterGraph;
        public bool IsSignalClusterGraph
        {
            get { return _isSignalClusterGraph; }
            set
            {
                if (_isSignalClusterGraph == value)
                    return;
                _isSignalClusterGraph = value;
                OnPropertyChanged(nameof(IsSignalClusterGraph));
            }
        }

        private bool _isLog2ClusterGraph;
        public bool IsLog2ClusterGraph
        {
            get { return _isLog2ClusterGraph; }
            set
            {
                if (value == _isLog2ClusterGraph)
                    return;
                _isLog2ClusterGraph = value;
                OnPropertyChanged(nameof(IsLog2ClusterGraph));
            }
        }

        private ClusterLegendVM _clustersLegend;
        public ClusterLegendVM ClustersLegend
        {
            get { return _clustersLegend; }
            set
            {
                if (Equals(value, _clustersLegend))
                    return;
                _clustersLegend = value;
                OnPropertyChanged(nameof(ClustersLegend));
            }
        }

        private string _xAxisLabel = ClusterGraphXAxisLabel;
        public string XAxisLabel
        {
            get { return _xAxisLabel; }
            private set
            {
                if (_xAxisLabel == value)
                    return;
                _xAxisLabel = value;
                OnPropertyChanged(nameof(XAxisLabel));
            }
        }

        private string _yAxisLabel = ClusterGraphYAxisLabel;
        public string YAxisLabel
        {
            get { return _yAxisLabel; }
            set
            {
                if (_yAxisLabel == value)
                    return;
                _yAxisLabel = value;
                OnPropertyChanged(nameof(YAxisLabel));
            }
        }

        public ICommand RevertCommand { get; private set; }

        public event Action CallsChanged;

        public ClusterGraphVM(ISNPSummaryTableVM snpSummaryTable, ITableVM sampleTable, IDialogService dialogService,
            IConfigurationService configurationService, IAnalysisResult analysisResult, ILibraryService libraryService, IClusterModelsVM clusterModels, bool isDefault) 
            : base(GraphHelper.GetDefaultGraphName(GraphType.ClusterGraph), sampleTable, null, null, 
                   new ClusterGraphShapePickerVM(sampleTable), new ClusterGraphColorPickerVM(sampleTable, clusterModels), isDefault)
        {
            _analysisResult = analysisResult;
            this.ClusterModelsVM = clusterModels;
            // The reader is taken once from the analysis result and used for all later reads and
            // call edits.
            _snpDataReader = _analysisResult.CurrentSNPDataReader;
            _dialogService = dialogService;
            LibraryService = libraryService;

            SNPSummaryTable = snpSummaryTable;
            SNPSummaryTable.Collection.SelectionChanged += SNPSummaryTable_SelectionChanged;

            // The legend is created on the UI thread and only when an application dispatcher
            // exists; without one, ClustersLegend stays null.
            if (Application.Current?.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() => { ClustersLegend = new ClusterLegendVM(); });
            }

            // The command's bool argument becomes RevertCalls' selectionOnly flag.
            RevertCommand = new GenericCommand<bool>(x => RevertCalls(x));
            // Initialize with what the user selects in the other graph
            SNPSummaryTable_SelectionChanged(this, EventArgs.Empty);

            // Created after the initial selection sync, so that sync runs while GraphTypeSelect is
            // still null.
            GraphTypeSelect = new GraphTypeVM(this);
            // Stores the starting ranges in the base class's auto-range fields, computed from
            // whatever data the initial sync loaded.
            GetAutoScaleRange(out _autoRangeX, out _autoRangeY);
        }

        protected override void OnTableCollectionChanged()
        {
            // The data collection is sized and filled from the sample table, so a table change
            // needs a full rebuild before the base handling.
            Reload();
            base.OnTableCollectionChanged();
        }

        protected override void OnTableSelectionChanged()
        {
            // A selection change only changes highlighting, so bumping RefreshFlag to redraw is
            // enough; no data is rebuilt.
            RefreshFlag++;
        }

        private void SNPSummaryTable_SelectionChanged(object sender, EventArgs e)
        {
            // Sets the field directly, without notifying or reloading, so the Reload below builds
            // with "B/A" before the real default is known.
            _selectedAllelePair = "B/A";

            // Only the first selected summary row is graphed; with nothing selected the graph is
            // cleared.
            var snp = SNPSummaryTable.Collection.SelectedRows.FirstOrDefault();
            if (snp == null)
            {
                CurrentSNP = null;
                Reload();
            }
            else if (CurrentSNP != snp.ID)
            {
                CurrentSNP = snp.ID;
                Reload();
            }

            // The pair list and default pair are derived from the freshly loaded data. Setting
            // SelectedAllelePair then reloads a second time with that pair.
            UpdateDrawByPickerData(DataCollection);
            SelectedAllelePair = FindDefaultDrawBySelection();
        }

        public void UpdateCurrentSNPDisplay()
        {
            if (String.IsNullOrEmpty(CurrentSNP))
            {
                CurrentSNPDisplay = null;
                return;
            }

            // The SNP ID is matched case-insensitively. If no summary row matches, the raw ID is
            // shown.
            var row = SNPSummaryTable.Collection.FirstOrDefault(r => string.Equals(r.ID, CurrentSNP, StringComparison.InvariantCultureIgnoreCase));
            if (row == null)
            {
                CurrentSNPDisplay = CurrentSNP;
                return;
            }

            string displayName = null;
            var column = SNPSummaryTable.AllColumns.FirstOrDefault(c => c.ColumnKey == "Alternate Marker Name");
            // If the column is absent, displayName stays null and the row ID is shown alone. For
            // example, an alternate name "ABC" on row "SNP1" gives "ABC (SNP1)".
            column?.GetStringValueRetriever().TryGetValue(row, out displayName);

            CurrentSNPDisplay = !String.IsNullOrWhiteSpace(displayName)
                                    ? displayName + $" ({row.ID})"
                                    : row.ID;
        }

        private bool _isInExportMode;

        /// <summary>
        /// When in Export Mode, Reports will generate defaults for the "DrawBy" allele calls drop-down.
        /// </summary>
        public void BeginExport()
        {
            _isInExportMode = true;
        }

        /// <summary>
        /// Once Export has completed, Export Mode will end and the user's selection will persist.
        /// </summary>
        public void EndExport()
        {
            _isInExportMode = false;
        }

        public void Reload()
        {
            // With no SNP, the data, models and model panel are cleared and a redraw is requested
            // before returning.
            if (CurrentSNP == null)
            {
                DataCollection = null;
                ClusterModelsVM.ClearGraphModels();
                ClusterModelsVM.IsVisible = false;
                RefreshFlag++;
                return;
            }

            // Building the collection also sets the axis labels and fills LogRatio and Strength
            // for the current GraphType.
            DataCollection = GetSNPDataCollection(CurrentSNP);

            if (GraphType == GraphType.ClusterGraph)
            {
                IsClusterGraph = true;
                IsSignalClusterGraph = false;
                IsLog2ClusterGraph = false;

                XAxisLabel = XAxisLabel;
                YAxisLabel = YAxisLabel;

                // Prior and posterior models are shown on the Contrast graph only for SNPs with at
                // most two alleles.
                ClusterModelsVM.IsVisible = IsBiAllelicSnp();
                ClusterModelsVM.PriorsSelectLabelText = "Prior";
                ClusterModelsVM.PosteriorsSelectLabelText = "Posterior";
            }
            else if (GraphType == GraphType.SignalClusterGraph)
            {
                IsClusterGraph = false;
                IsSignalClusterGraph = true;
                IsLog2ClusterGraph = false;

                XAxisLabel = XAxisLabel;
                YAxisLabel = YAxisLabel;

                // The raw-signal graph never shows cluster models.
                ClusterModelsVM.IsVisible = false;
                ClusterModelsVM.PriorsSelectLabelText = "Prior";
                ClusterModelsVM.PosteriorsSelectLabelText = "Posterior";
            }
            else if (GraphType == GraphType.Log2Graph)
            {
                IsClusterGraph = false;
                IsSignalClusterGraph = false;
                IsLog2ClusterGraph = true;

                // The Log2 graph shows models only for SNPs with more than two alleles, under the
                // "MA" captions.
                ClusterModelsVM.IsVisible = IsMultiAllelicSnp();
                ClusterModelsVM.PriorsSelectLabelText = "MA Prior";
                ClusterModelsVM.PosteriorsSelectLabelText = "MA Posterior";
            }

            // Models are refreshed before the legend and auto-scale, which both read
            // ClusterModelsVM.GraphModels.
            ClusterModelsVM.UpdateGraphModels();

            UpdateShapePickerData(DataCollection);
            UpdateColorPickerData(DataCollection);
            UpdateClusterLegend();

            // The range is recomputed after the new points and models are in place, so it covers
            // both.
            UpdateAutoScale();
            RefreshFlag++;

            // Tells the view whether this SNP's calls differ in the reader from their originals;
            // RevertCalls needs this to be true.
            HasChanged = _snpDataReader.HasChanged(CurrentSNP);

            XAxisLabel = XAxisLabel;
            YAxisLabel = YAxisLabel;

            // Raised unconditionally so bindings refresh even when the label strings did not
            // change.
            OnPropertyChanged(nameof(XAxisLabel));
            OnPropertyChanged(nameof(YAxisLabel));
        }

        private void UpdateClusterLegend()
        {
            // Without graph models there are no genotypes to list, and the legend keeps its
            // previous content.
            if (ClusterModelsVM.GraphModels == null)
                return;

            var genotypes = ClusterModelsVM.GetCurrentGenotypes();

            ClustersLegend.ClearClusterLegend();
            foreach (var genotype in genotypes)
            {
                // Each genotype's color depends on the full genotype list and the current sample
                // calls.
                var color = EllipseColorConverter.GetGenoTypeColor(genotype, genotypes, DataCollection.GetCalls());
                ClustersLegend.AddEllipsis(genotype, color);
            }

            ClustersLegend.AddPriorLineTypeLegend();
            ClustersLegend.AddPosteriorLineTypeLegend();
        }

        public bool IsBiAllelicSnp()
        {
            // If we only have 2 alleles (A and B) then this is a biallelic SNP.
            if (CallConverter.MaximumAlleles == 2) return true;
            // Reads the signal count of the current SNP's first sample; assumes CurrentSNP is set
            // and has at least one sample.
            return GetNumAllelesForCurrentSNP() <= 2;
        }

        public bool IsMultiAllelicSnp()
        {
            // When the converter allows only two alleles, no SNP counts as multi-allelic and the
            // reader is not queried.
            if (CallConverter.MaximumAlleles == 2) return false;
            return GetNumAllelesForCurrentSNP() > 2;
        }

        public int GetNumAllelesForCurrentSNP()
        {
            ProbesetRow probeSet = _snpDataReader.GetProbesetRowByID(CurrentSNP);
            // The first sample's signal array length stands for the allele count of every sample
            // in this probeset.
            return probeSet.Samples[0].allelesSignals.Length;
        }

        protected virtual void UpdateColorPickerData(SNPDataCollection snpDataCollection)
        {
            ((ClusterGraphColorPickerVM)ColorPicker).DataCollection = snpDataCollection;
        }

        protected virtual void UpdateShapePickerData(SNPDataCollection snpDataCollection)
        {
            ((ClusterGraphShapePickerVM)ShapePicker).DataCollection = snpDataCollection;
        }

        protected virtual void UpdateDrawByPickerData(SNPDataCollection snpDataCollection)
        {
            // A null or empty collection leaves AllelePairs unchanged.
            if (snpDataCollection == null)
                return;

            if (snpDataCollection.Count > 0)
            {
                // The pair names depend only on how many allele signals the first data point
                // carries.
                var callsFromCallMap = CallConverter.GetCallsFromCallMapWithFunctionalNaming((snpDataCollection[0].Data).allelesSignals.Length);
                AllelePairs = new ObservableCollection<string>(callsFromCallMap);
            }
        }

        private string FindDefaultDrawBySelection()
        {
            string result;
            // Returns an empty string when there is nothing to inspect. GetSNPDataCollection
            // treats empty as "B/A", while the SelectedAllelePair setter ignores it.
            if (CurrentSNP == null || DataCollection == null || _snpDataReader == null)
            {
                return "";
            }

            // Reads the current DataCollection. During a Reload this is still the collection from
            // before the rebuild.
            var calls = DataCollection.GetCalls().ToArray();
            var probeSet = _snpDataReader.GetProbesetRowByID(CurrentSNP);
            int maxAllele = CallConverter.MaximumAlleles;
            // Mult-allelic SNP with more than 2 alleles. 
            if (CallConverter.MaximumAlleles > 2)
                maxAllele = probeSet.Samples[0].allelesSignals.Length;

            Dictionary<string, int> labelCount = new Dictionary<string, int>();
            var alleleCharacters = CallConverter.GetAlleleCharactersBasedOnAlleleCount(maxAllele);
            List<KeyValuePair<string, int>> labelCountList;
            // Counts how often each allowed allele letter appears in the first two characters of
            // every call. For example, calls AA, AB, BB, BB give A=3 and B=5.
            foreach (var call in calls)
            {
                if (call.Length > 0)
                {
                    if (alleleCharacters.Contains(call.Substring(0, 1)) == true)
                    {
                        if (labelCount.ContainsKey(call.Substring(0, 1)))
                        {
                            var counter = labelCount[call.Substring(0, 1)];
                            counter++;
                            labelCount[call.Substring(0, 1)] = counter;
                        }
                        else
                        {
                            labelCount.Add(call.Substring(0, 1), 1);
                        }
                    }
                }

                if (call.Length > 1)
                {
                    if (alleleCharacters.Contains(call.Substring(1, 1)) == true)
                    {
                        if (labelCount.ContainsKey(call.Substring(1, 1)))
                        {
                            var counter = labelCount[call.Substring(1, 1)];
                            counter++;
                            labelCount[call.Substring(1, 1)] = counter;
                        }
                        else
                        {
                            labelCount.Add(call.Substring(1, 1), 1);
                        }
                    }
                }
            }

            labelCountList = labelCount.ToList();

            // Ascending by count, so the most frequent letter ends up last; BestAllelesForDisplay
            // relies on this order.
            labelCountList.Sort(delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2) { return pair1.Value.CompareTo(pair2.Value); });

            // If we have more than 1 allele label, we are going to choose the alleles with the highest frequency 
            if (labelCountList.Count > 1)
            {
                // With A=3 and B=5, this returns [B, A], giving the candidate "B/A".
                var bestAlleleLabels = BestAllelesForDisplay(labelCountList);

                string myString1 = bestAlleleLabels[0] + "/" + bestAlleleLabels[1];

                // This is a sanity check to make sure this allele is indeed in the the draw by selector. If this allele not there then we reset back to the default
                if (_allelePairs.Contains(myString1))
                {
                    result = myString1;
                }
                else
                    result = "B/A";
            }
            // This means we only found 1 allele label so  we are going to choose the frequent allele followed by the A (e.g. B/A) 
            else if (labelCountList.Count == 1)
            {
                // A single observed letter X is paired as "X/A", provided that pair is offered.
                if (_allelePairs.Contains(labelCountList[0].Key + @"/A") == true)
                {
                    result = labelCountList[0].Key + @"/A";
                }
                else
                    result = "B/A";
            }
            // This means we could not compute the alleles here so we go to a default
            else
            {
                result = "B/A";
            }

            return result;
        }

        private static List<string> BestAllelesForDisplay(IEnumerable<KeyValuePair<string, int>> myList)
        {
            // Groups letters by count, so letters that tie are joined with commas under one count
            // key.
            Dictionary<int, string> countList = new Dictionary<int, string>();
            List<string> bestAlleles = new List<string>();

            foreach (var myPair in myList)
            {
                if (countList.ContainsKey(myPair.Value))
                {
                    var alleleLabel = countList[myPair.Value];
                    alleleLabel = alleleLabel + "," + myPair.Key;
                    countList[myPair.Value] = alleleLabel;
                }
                else
                {
                    countList.Add(myPair.Value, myPair.Key);
                }
            }

            // Takes the last key as the highest count, which holds when keys come back in the
            // order they were added from the ascending list.
            var countKeys = countList.Keys.ToList();

            // Try to get the greatest frequency of the allele label
            var FirstAlleleLabels = countList[countKeys[countKeys.Count - 1]].Split(',').ToList();
            // Ties are broken alphabetically. For example, A=4 and B=4 give [A, B], which is
            // reversed below to [B, A].
            FirstAlleleLabels.Sort();

            if (FirstAlleleLabels.Count > 1)
            {
                bestAlleles.Add(FirstAlleleLabels[0]);
                bestAlleles.Add(FirstAlleleLabels[1]);
            }
            else
            {
                // A single top letter falls through to take the best letter from the next lower
                // count.
                bestAlleles.Add(FirstAlleleLabels[FirstAlleleLabels.Count - 1]);
            }

            // This takes for candidates for 3 or more best labels.
            if (bestAlleles.Count > 1)
            {
                bestAlleles.Reverse();
                return bestAlleles;
            }
            else
            {
                // Next try to get the 2nd greatest frequency of the allele label.
                var secondAlleleLabels = countList[countKeys[countKeys.Count - 2]].Split(',').ToList();
                secondAlleleLabels.Sort();
                bestAlleles.Add(secondAlleleLabels[0]);
                // Sorting then reversing puts the alphabetically later letter first. For example,
                // B=5 and A=3 give [B, A] for "B/A".
                bestAlleles.Sort();
                bestAlleles.Reverse();
                return bestAlleles;
            }
        }

        private SNPDataCollection GetSNPDataCollection(string snpId)
        {
            // The collection is sized to the sample table, not the reader, so HasData is indexed
            // by table position.
            SNPDataCollection result = new SNPDataCollection(SampleTable.Collection.Count);
            char[] separators = { '/' };
            ProbesetRow snp = _snpDataReader.GetProbesetRowByID(snpId);

            // In export mode the pair is recomputed from the data instead of using the user's
            // choice, and it is written back so the selector shows it.
            var calls = _isInExportMode
                ? FindDefaultDrawBySelection()
                : _selectedAllelePair;

            if (String.IsNullOrEmpty(calls))
                calls = "B/A";

            // When we're exporting, populate the Selector with the calculated default value
            if (_isInExportMode)
            {
                _selectedAllelePair = calls;
            }

            // The pair is split on '/', and each part's first letter is turned into a zero-based
            // signal index. For example, "B/A" gives indexY 0 from "A" and indexX 1 from "B".
            string[] splittedCalls = calls.Split(separators);
            // Grab the first allele and subtract 65 based off of the ASCII value. A = 0, B = 1 and so on.
            int indexY = splittedCalls[1].ToCharArray()[0] - 65;

            // Grab the second allele and subtract 65 based off of the ASCII value. A = 0, B = 1 and so on.
            int indexX = splittedCalls[0].ToCharArray()[0] - 65;

            // If the array indexes are invalid we default to the 2 alleles
            if (!IsArrayIndexValidForSNP(snp, indexY, indexX))
            {
                indexY = 0;
                indexX = 1;
            }

            if (GraphType == GraphType.SignalClusterGraph)
            {
                // The X label names the second part of the pair, whose signal goes into LogRatio,
                // the value plotted on X; the Y label names the first part.
                XAxisLabel = SignalClusterGraphLabel + " " + splittedCalls[1].ToCharArray()[0];
                YAxisLabel = SignalClusterGraphLabel + " " + splittedCalls[0].ToCharArray()[0];
            }
            else if (GraphType == GraphType.Log2Graph)
            {
                XAxisLabel = Log2GraphLabel + " " + splittedCalls[1].ToCharArray()[0];
                YAxisLabel = Log2GraphLabel + " " + splittedCalls[0].ToCharArray()[0];
            }
            else
            {
                XAxisLabel = ClusterGraphXAxisLabel;
                YAxisLabel = ClusterGraphYAxisLabel;
            }

            // Writes the plotted values into each sample of the probeset row, in a form that
            // depends on the graph type: raw signals, contrast and size, or base-2 logs.
            for (int i = 0; i < snp.Samples.Length; i++)
            {
                float firstAllele = snp.Samples[i].allelesSignals[indexY];
                float secondAllele = snp.Samples[i].allelesSignals[indexX];

                if (GraphType == GraphType.SignalClusterGraph)
                {
                    snp.Samples[i].LogRatio = firstAllele;
                    snp.Samples[i].Strength = secondAllele;
                }
                else if (GraphType == GraphType.ClusterGraph)
                {
                    snp.Samples[i].LogRatio = _transformMath.TransformLogRatio(firstAllele, secondAllele);
                    snp.Samples[i].Strength = _transformMath.TransformStrength(firstAllele, secondAllele);

                }
                else if (GraphType == GraphType.Log2Graph)
                {
                    // A zero or negative signal yields negative infinity or NaN here.
                    snp.Samples[i].LogRatio = (float)Math.Log(firstAllele, 2.0);
                    snp.Samples[i].Strength = (float)Math.Log(secondAllele, 2.0);
                }
            }

            // Only table samples the reader knows (index 0 or more) get a point, so the result can
            // hold fewer entries than the table.
            for (var i = 0; i < SampleTable.Collection.Count; i++)
            {
                var sample = SampleTable.Collection[i];
                int sampleIndex = _snpDataReader.GetSampleIndex(sample.ID);
                if (sampleIndex >= 0)
                {
                    // The view model keeps the reader's sample index, which ChangeCalls and
                    // RevertCalls use to address the call arrays.
                    result.Add(new SNPRawDataVM(sample, snp.Samples[sampleIndex], sampleIndex));
                    result.HasData[i] = true;
                }
            }

            return result;
        }

        private bool IsArrayIndexValidForSNP(ProbesetRow snp, int arrayIndexForFirstAlleleSignal, int arrayIndexForSecondAlleleSignal)
        {
            // Bounds are taken from the first sample's signal array, like the allele count
            // elsewhere.
            if (arrayIndexForFirstAlleleSignal > (snp.Samples[0].allelesSignals.GetUpperBound(0)) ||
                arrayIndexForSecondAlleleSignal > (snp.Samples[0].allelesSignals.GetUpperBound(0)))
            {
                return false;
            }

            return true;
        }

        protected override FrameworkElement CreateView()
        {
            return new ClusterGraphView(_dialogService);
        }

        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            // These sentinels remain when there are no points and no models, which selects the
            // default ranges below.
            double x_min = double.MaxValue;
            double x_max = double.MinValue;
            double y_min = double.MaxValue;
            double y_max = double.MinValue;

            if (DataCollection != null && DataCollection.Count > 0)
            {
                y_min = DataCollection.Min(s => s.Data.Strength);
                y_max = DataCollection.Max(s => s.Data.Strength);
                x_min = DataCollection.Min(s => s.Data.LogRatio);
                x_max = DataCollection.Max(s => s.Data.LogRatio);
            }

            if (ClusterModelsVM.GraphModels != null)
            {
                foreach (var calls in ClusterModelsVM.GraphModels)
                {
                    // Samples 25 points around each model ellipse, starting at -π in steps of
                    // 2π/25. Each point is rotated by the model's angle so the range also covers
                    // the drawn ellipses.
                    for (int i = 0; i < 25; i++)
                    {
                        const int steps = 25;

                        double angle = (i * 2.0 * Math.PI / steps) - Math.PI;

                        double x = calls.MeanX + calls.SDx * Math.Cos(angle) * Math.Cos(calls.Radians) - calls.SDy * Math.Sin(angle) * Math.Sin(calls.Radians);
                        double y = calls.MeanY + calls.SDy * Math.Sin(angle) * Math.Cos(calls.Radians) + calls.SDx * Math.Cos(angle) * Math.Sin(calls.Radians);

                        y_min = Math.Min(y_min, y);
                        y_max = Math.Max(y_max, y);

                        x_min = Math.Min(x_min, x);
                        x_max = Math.Max(x_max, x);
                    }
                }
            }

            if (x_min.IsMinOrMax() || x_max.IsMinOrMax() || y_min.IsMinOrMax() || y_max.IsMinOrMax())
            {
                rangeX = GraphConstants.DEFAULT_LOG_RANGE;
                rangeY = GraphConstants.DEFAULT_STRENGTH_RANGE;
            }
            else
            {
                // Pads each side by 2.5% of the span. For example, an X span of 0 to 10 becomes
                // -0.25 to 10.25 before rounding.
                double yPad = (y_max - y_min) * 0.025;
                double xPad = (x_max - x_min) * 0.025;
                y_min -= yPad;
                y_max += yPad;
                x_min -= xPad;
                x_max += xPad;

                rangeX = new GraphRange(x_min, x_max);
                rangeY = new GraphRange(y_min, y_max);
            }

            // When PLIER ran, there is no variability in the X dimension, so make a wider range
            if (rangeX.Min == rangeX.Max)
                rangeX = rangeX.Max == 0
                    ? GraphConstants.DEFAULT_LOG_RANGE
                    : new GraphRange(rangeX.Max + Math.Abs(rangeX.Max), rangeX.Max - Math.Abs(rangeX.Min));

            // This might happen if the selected axis is not present
            if (rangeY.Min == rangeY.Max)
                rangeY = rangeY.Max == 0
                    ? GraphConstants.DEFAULT_STRENGTH_RANGE
                    : new GraphRange(rangeY.Max + Math.Abs(rangeY.Max), rangeY.Max - Math.Abs(rangeY.Min));

            // Rounding to nice bounds happens after padding and the degenerate-range handling.
            rangeX = GraphHelper.RoundToNiceRange(rangeX);
            rangeY = GraphHelper.RoundToNiceRange(rangeY);

            // Both signal-style graphs get one shared square range, the union of both axes, so A
            // and B are drawn on the same scale.
            if (IsSignalClusterGraph || IsLog2ClusterGraph)
            {
                rangeX = new GraphRange(Math.Min(rangeX.Min, rangeY.Min), Math.Max(rangeX.Max, rangeY.Max));
                rangeY = new GraphRange(Math.Min(rangeX.Min, rangeY.Min), Math.Max(rangeX.Max, rangeY.Max));
            }
        }

        public void GeneratePDFReport()
        {
            new ClusterGraphPDFReportGenerator(this, _dialogService).GeneratePDFReport();
        }

        public void ChangeCalls(string newCall)
        {
            if (CurrentSNP == null || DataCollection == null || _snpDataReader == null)
                return;

            // Only points whose sample-table row is selected are changed; points without a row are
            // skipped.
            var selectedData = DataCollection.Where(data => data.Row != null && data.Row.IsSelected).ToArray();
            if (selectedData.Length == 0)
                return;

            var newCallByte = CallConverter.Convert(newCall);
            // If every selected sample already has the new call, nothing is written and no reload
            // happens.
            if (selectedData.All(d => d.Data.CallByte == newCallByte))
                return;

            // BeginProcess is paired with EndProcess in the finally block, so it closes even if
            // the update or reload throws.
            _dialogService.BeginProcess(false);

            try
            {
                // Sized to every sample in the reader; samples not shown in this graph stay null
                // in the array passed to UpdateProbeset.
                var allSamples = new sbyte?[_snpDataReader.SampleCount];
            
                foreach (var data in DataCollection)
                {
                    // Starts from the current calls so unselected samples keep their values, then
                    // the selected ones are overwritten.
                    allSamples[data.SampleIndex] = data.Data.CallByte;
                }

                foreach (var data in selectedData)
                {
                    allSamples[data.SampleIndex] = newCallByte;
                }

                _snpDataReader.UpdateProbeset(CurrentSNP, allSamples);

                // The reload picks up the new calls and refreshes HasChanged before listeners are
                // told through CallsChanged.
                Reload();

                CallsChanged?.Invoke();
            }
            finally
            {
                _dialogService.EndProcess();
            }
        }

        public void RevertCalls(bool selectionOnly)
        {
            // Does nothing unless the reader reports that this SNP has edits.
            if (CurrentSNP == null || DataCollection == null || _snpDataReader == null || !HasChanged)
                return;

            _dialogService.BeginProcess(false);

            string snpId = CurrentSNP;

            try
            {
                if (selectionOnly)
                {
                    if (!DataCollection.Any(data => data.Row != null && data.Row.IsSelected))
                        return;

                    var originalCalls = _snpDataReader.GetOriginalCalls(snpId);
                    var allSamples = new sbyte?[_snpDataReader.SampleCount];

                    foreach (var data in DataCollection)
                    {
                        // Selected samples get their original call back, and the others keep their
                        // current edited call.
                        allSamples[data.SampleIndex] = data.Row != null && data.Row.IsSelected
                                                        ? originalCalls[data.SampleIndex]
                                                        : data.Data.CallByte;
                    }

                    // If the merged calls now equal the originals entirely, the whole probeset is
                    // reverted instead of stored as an edit, which clears its changed state.
                    if (AreSame(allSamples, originalCalls))
                        _snpDataReader.RevertProbeset(snpId);
                    else
                        _snpDataReader.UpdateProbeset(snpId, allSamples);
                }
                else
                {
                    // A full revert restores every sample's original call regardless of selection.
                    _snpDataReader.RevertProbeset(snpId);
                }

                Reload();

                CallsChanged?.Invoke();
            }
            finally
            {
                _dialogService.EndProcess();
            }
        }

        private static bool AreSame(sbyte?[] array1, sbyte[] array2)
        {
            if (array1.Length != array2.Length)
                return false;

            for (int i = 0; i < array1.Length; i++)
            {
                // A missing entry, meaning a sample not in this graph, counts as a difference, so
                // a partial array never matches.
                if (!array1[i].HasValue)
                    return false;
                if (array1[i].Value != array2[i])
                    return false;
            }

            return true;
        }

        protected override void OnDispose()
        {
            if (SNPSummaryTable != null)
            {
                // Unhooks from the summary table so it no longer keeps this view model alive or
                // calls back into it after disposal.
                SNPSummaryTable.Collection.SelectionChanged -= SNPSummaryTable_SelectionChanged;
                SNPSummaryTable = null;
            }

            if (ClusterModelsVM != null)
            {
                // This view model disposes the cluster models it was given.
                ClusterModelsVM.Dispose();
            }

            base.OnDispose();
        }

        public void LoadPosteriorCommands()
        {
            ClusterModelsVM.LoadPosteriorCommands();
        }

        public void LoadSuitcasePosteriorFile(string name, string posteriorFileName)
        {
            ClusterModelsVM.PosteriorCommands.LoadSuitcasePosteriorFile(name, posteriorFileName);
        }

        public void SetDefaultDrawBySelection()
        {
            // Recomputes the draw-by pair from the current data; a non-empty result reloads the
            // graph through the setter.
            SelectedAllelePair = FindDefaultDrawBySelection();
        }
    }
}
