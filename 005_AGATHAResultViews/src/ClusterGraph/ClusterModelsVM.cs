/*
 * Keeps the posterior, prior and special-SNP readers of the cluster graph and turns them into the
 * model list and summary shown for the graph's current probeset. UpdateGraphModels reloads the
 * model files from the analysis settings whenever the graph type differs from the one they were
 * loaded for, then picks a loader by graph type. Setting any reader redraws the graph unless a
 * bulk load is in progress, so loading several readers does not redraw once per reader. Until
 * SetClusterGraphVM attaches a graph, updates only clear the models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Resources;
using AGATHA_ResultViews.ClusterGraph.ClusterCommands;
using AGATHA_ResultViews.Graph;
using DataAccess.Services;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Holds the prior and posterior model files and the special SNPs of the cluster graph and
    /// the cluster models drawn for its current probeset. The model files are chosen per graph
    /// type (settings "Viewer.ClusterGraph.PriorModel" and ".PosteriorModel" in the graph type's
    /// category: none, a batch part, a file path, or missing for the default); the contrast and
    /// signal graphs read the bi-allelic models, the log2 graph the multi-allelic ones.
    /// </summary>
    public class ClusterModelsVM : DisposableVM, IClusterModelsVM
    {
        /// <summary>
        /// This setting value means the user chose no model; an empty or missing setting means the
        /// default instead.
        /// </summary>
        private const string MODEL_NONE_SETTING = "__none__";
        private const string PosteriorSetting = "Viewer.ClusterGraph.PosteriorModel";
        private const string PriorSetting = "Viewer.ClusterGraph.PriorModel";
        private const string BiAllelicPosteriorsFileName = "AxiomGT1.snp-posteriors.txt";
        private const string MultiAllelicPosteriorsFileName = "AxiomGT1.snp-posteriors.multi.txt";

        private readonly IAnalysisResult _analysisResult;
        private readonly ClusterModelsBuilderFactory _factory;
        private ClusterGraphVM _clusterGraph;
        /// <summary>
        /// Records the graph type the current model files were loaded for. It is null until the
        /// first update, so the first update with a probeset always loads them.
        /// </summary>
        private GraphType? _modelsGraphType;
        /// <summary>
        /// While this is true, the reader setters skip ReloadGraph, so loads made during setup or
        /// an update cause no nested or repeated redraws.
        /// </summary>
        private bool _isLoadingModels;

        private ClusterModelsBuilder _posteriorModelReader;
        private ClusterModelsBuilder _priorModelReader;
        private SpecialSNPReader _specialSNPsReader;
        private List<ClusterModel> _graphModels;
        private bool _isVisible;
        private string _priorsSelectLabelText = "Prior";
        private string _posteriorsSelectLabelText = "Posterior";
        private ClustersSummary _clustersSummaryReport;

        public ClusterModelsVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService,
            ILibraryService libraryService, IFileService fileService)
        {
            _analysisResult = analysisResult;
            _factory = new ClusterModelsBuilderFactory();

            PosteriorCommands = new PosteriorCommandsVM(dialogService, analysisResult, _factory, this);
            PosteriorCommands.SetAllowedFileFormats(new[] { ".txt" });
            PriorCommands = new PriorCommandsVM(dialogService, configurationService, libraryService, analysisResult, this);
            SpecialSnpsCommands = new SpecialSnpsCommandsVM(dialogService, new ConfigurationReader(analysisResult, libraryService),
                configurationService, analysisResult, libraryService, this);
        }

        public PosteriorCommandsVM PosteriorCommands { get; set; }
        public PriorCommandsVM PriorCommands { get; set; }
        public SpecialSnpsCommandsVM SpecialSnpsCommands { get; set; }

        public ClustersSummary ClustersSummaryReport
        {
            get => _clustersSummaryReport;
            set => SetField(ref _clustersSummaryReport, value);
        }

        public List<ClusterModel> GraphModels
        {
            get => _graphModels;
            private set
            {
                _graphModels = value;
                OnPropertyChanged(nameof(GraphModels));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetField(ref _isVisible, value);
        }

        public string PriorsSelectLabelText
        {
            get => _priorsSelectLabelText;
            set => SetField(ref _priorsSelectLabelText, value);
        }

        public string PosteriorsSelectLabelText
        {
            get => _posteriorsSelectLabelText;
            set => SetField(ref _posteriorsSelectLabelText, value);
        }

        /// <summary>
        /// Replacing a model file disposes the previous one and redraws the graph.
        /// </summary>
        public ClusterModelsBuilder PosteriorModelReader
        {
            get => _posteriorModelReader;
            set
            {
                // Assigning the same builder again is ignored; otherwise the setter would dispose
                // the builder it then keeps.
                if (ReferenceEquals(_posteriorModelReader, value))
                    return;
                _posteriorModelReader?.Dispose();
                _posteriorModelReader = value;
                OnPropertyChanged(nameof(PosteriorModelReader));
                ReloadGraph();
            }
        }

        public ClusterModelsBuilder PriorModelReader
        {
            get => _priorModelReader;
            set
            {
                if (ReferenceEquals(_priorModelReader, value))
                    return;
                _priorModelReader?.Dispose();
                _priorModelReader = value;
                OnPropertyChanged(nameof(PriorModelReader));
                ReloadGraph();
            }
        }

        public SpecialSNPReader SpecialSNPsReader
        {
            get => _specialSNPsReader;
            set
            {
                _specialSNPsReader = value;
                OnPropertyChanged(nameof(SpecialSNPsReader));
                ReloadGraph();
            }
        }

        public void SetClusterGraphVM(ClusterGraphVM clusterGraph)
        {
            _clusterGraph = clusterGraph;
            PosteriorCommands.SetClusterGraph(clusterGraph);
            PriorCommands.SetClusterGraph(clusterGraph);
            PriorCommands.Load();
            SpecialSnpsCommands.Load();
            LoadPosteriorCommands();

            // The special-SNP reader is set under the loading flag so its setter does not redraw.
            // The single ReloadGraph after the finally redraws once with every command loaded.
            _isLoadingModels = true;
            try
            {
                SpecialSNPsReader = SpecialSnpsCommands.LoadSpecialSNPsFromSettings();
            }
            finally
            {
                _isLoadingModels = false;
            }
            ReloadGraph();
        }

        public void LoadPosteriorCommands()
        {
            PosteriorCommands.Load();
        }

        public void ClearGraphModels()
        {
            GraphModels = null;
            ClustersSummaryReport = null;
        }

        /// <summary>
        /// The distinct genotypes of the drawn models, in drawing order.
        /// </summary>
        public string[] GetCurrentGenotypes()
        {
            // Distinct keeps the first occurrence of each genotype, so the order follows
            // GraphModels. With no models the result is an empty array, not null.
            return GraphModels?.Select(m => m.GetGenotype()).Distinct().ToArray() ?? new string[0];
        }

        /// <summary>
        /// Rebuilds the models of the graph's current probeset and allele pair; the model files
        /// of the graph type are loaded first when the graph type has changed.
        /// </summary>
        public void UpdateGraphModels()
        {
            // With no graph or no probeset there is nothing to draw, and the model files are not
            // loaded either.
            if (_clusterGraph == null || _clusterGraph.CurrentSNP == null)
            {
                ClearGraphModels();
                return;
            }

            // Model files are kept per graph type, so switching between, for example, the contrast
            // and log2 graphs loads the other set. This happens even while models are hidden, so
            // the readers already match the graph when they are shown again.
            if (_modelsGraphType != _clusterGraph.GraphType)
            {
                LoadModelsFromSettings(_clusterGraph.GraphType);
            }

            // Hidden models are cleared after the files are loaded, which also removes the
            // summary.
            if (!IsVisible)
            {
                ClearGraphModels();
                return;
            }

            // The log2 graph gets the signal-space loader, and every other graph type gets the
            // contrast/size loader. GetAlleles is passed as a delegate, so the loader reads the
            // allele pair from the graph itself.
            var loader = _clusterGraph.GraphType == GraphType.Log2Graph
                ? new Log2SignalClusterModelsLoader(PosteriorModelReader, PriorModelReader, SpecialSNPsReader, GetAlleles)
                : new ContrastSizeClusterModelsLoader(PosteriorModelReader, PriorModelReader, SpecialSNPsReader, GetAlleles);

            var models = loader.Load(_clusterGraph.CurrentSNP);
            GraphModels = models;
            // The summary names the current prior and posterior files, or null where none is set.
            ClustersSummaryReport = new ClustersSummary(_clusterGraph.CurrentSNP, PriorModelReader?.Name, PosteriorModelReader?.Name, models);
        }

        /// <summary>
        /// The displayed allele pair "Y/X" (e.g. "B/A"): X is on the horizontal axis.
        /// </summary>
        private Alleles GetAlleles()
        {
            // With no selected pair, "B/A" is used. Splitting gives [Y, X]; for example "G/T"
            // yields pair[1] = T as X and pair[0] = G as Y. A value without '/' leaves a single
            // element, and pair[1] throws.
            var pair = (_clusterGraph.SelectedAllelePair ?? "B/A").Split('/');
            return new Alleles(pair[1], pair[0], _clusterGraph.GetNumAllelesForCurrentSNP());
        }

        private void LoadModelsFromSettings(GraphType graphType)
        {
            // The type is recorded before loading, so a load that throws is not retried on every
            // update. The flag stops each reader setter from redrawing mid-load.
            _modelsGraphType = graphType;
            _isLoadingModels = true;
            try
            {
                // This is set before any posterior is chosen below, so the posterior commands work
                // with the file name that fits the graph type.
                PosteriorCommands.PosteriorsFileName = graphType == GraphType.Log2Graph
                    ? MultiAllelicPosteriorsFileName
                    : BiAllelicPosteriorsFileName;

                // Settings are kept per graph type, with the enum name as the category.
                var category = graphType.ToString();
                var posterior = _analysisResult.GetSetting(PosteriorSetting, category);
                // A blank value selects the default posterior, and the none marker clears it. A
                // value naming an existing batch part is loaded through the commands. Anything
                // else is taken as a file path, and a file that fails to open leaves no posterior.
                if (string.IsNullOrWhiteSpace(posterior))
                    PosteriorModelReader = PosteriorCommands.GetDefaultPosterior(false);
                else if (posterior == MODEL_NONE_SETTING)
                    PosteriorModelReader = null;
                else if (_analysisResult.PartExists(posterior))
                    PosteriorCommands.LoadSuitcasePosteriorFile(System.IO.Path.GetFileNameWithoutExtension(posterior), posterior);
                else
                    PosteriorModelReader = TryCreate(() => _factory.CreatePosteriorFromFile(posterior));

                // The none marker clears the prior, and any other non-blank value is a file path.
                // A blank value falls back to the default prior path, which is used under the name
                // "Default" only when that file exists.
                var prior = _analysisResult.GetSetting(PriorSetting, category);
                if (prior == MODEL_NONE_SETTING)
                    PriorModelReader = null;
                else if (!string.IsNullOrWhiteSpace(prior))
                    PriorModelReader = TryCreate(() => _factory.CreatePriorFromFile(prior));
                else
                {
                    var priorPath = PriorCommands.GetPriorFilePath();
                    PriorModelReader = string.IsNullOrWhiteSpace(priorPath) || !System.IO.File.Exists(priorPath)
                        ? null
                        : TryCreate(() => _factory.CreatePriorFromFile(priorPath, "Default"));
                }
            }
            finally
            {
                _isLoadingModels = false;
            }
        }

        /// <summary>
        /// A saved model file that can no longer be read leaves the graph without that model.
        /// </summary>
        private static ClusterModelsBuilder TryCreate(Func<ClusterModelsBuilder> create)
        {
            // Every exception, including the factory's InvalidDataException for an unrecognised
            // header, yields null.
            try
            {
                return create();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ReloadGraph()
        {
            // Skipped while readers are being loaded in bulk, and before a graph is attached.
            if (_isLoadingModels || _clusterGraph == null)
                return;
            _clusterGraph.Reload();
        }

        protected override void OnDispose()
        {
            // Readers are disposed through the fields rather than the setters, so disposal causes
            // no property change and no redraw.
            _posteriorModelReader?.Dispose();
            _posteriorModelReader = null;
            _priorModelReader?.Dispose();
            _priorModelReader = null;
            // Dropping the graph makes any later ReloadGraph do nothing and makes
            // UpdateGraphModels only clear the models.
            _clusterGraph = null;
            base.OnDispose();
        }
    }
}
