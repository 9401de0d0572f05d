/*
 * Exposes three commands for the prior cluster model of a cluster graph: pick a file, use the
 * analysis default, or turn priors off. Each command sets the prior reader on the shared
 * cluster-models object and records the choice in a setting whose category is the graph's type
 * name, so SetClusterGraph must be called before any command runs. The command properties stay
 * null until Load creates them. The default prior's path comes from the analysis configuration,
 * with the array type's library folder as a fallback.
 */
using System;
using System.IO;
using System.Windows.Input;
using AGATHA_Resources;
using DataAccess.Services;
using AGATHA_Library;

namespace AGATHA_ResultViews.ClusterGraph.ClusterCommands
{
    public class PriorCommandsVM
    {
        private const string MODEL_NONE_SETTING = "__none__";
        private readonly IClusterModelsVM _clusterModelsVM;
        private ClusterGraphVM _clusterGraphVM;
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        /// <summary>
        /// Default filter for the file dialog; SetAllowedFileFormats replaces the whole array.
        /// </summary>
        private string[] _priorFileFormats = new[] { ".models", ".txt", ".a5" };
        private readonly ClusterModelsBuilderFactory _clusterModelsBuilderFactory;
        private readonly ConfigurationReader _configurationReader;
        private readonly ILibraryService _libraryService;

        public ICommand SelectPriorCommand { get; private set; }
        public ICommand UseDefaultPriorCommand { get; private set; }
        public ICommand DisablePriorCommand { get; private set; }

        public PriorCommandsVM(IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, IAnalysisResult analysisResult, IClusterModelsVM clusterModelsVM)
        {
            _clusterModelsBuilderFactory = new ClusterModelsBuilderFactory();
            _libraryService = libraryService;
            _configurationService = configurationService;

            _analysisResult = analysisResult;
            _clusterModelsVM = clusterModelsVM;
            _dialogService = dialogService;
            _configurationReader = new ConfigurationReader(_analysisResult, libraryService);
        }

        public void SetClusterGraph(ClusterGraphVM clusterGraph)
        {
            _clusterGraphVM = clusterGraph;
        }

        public void SetAllowedFileFormats(string[] allowedFormats)
        {
            _priorFileFormats = allowedFormats;
        }

        public void Load()
        {
            SelectPriorCommand = new GenericCommand(SelectPrior, true);
            UseDefaultPriorCommand = new GenericCommand(UseDefaultPrior, true);
            DisablePriorCommand = new GenericCommand(DisablePrior, true);
        }

        private void SelectPrior()
        {
            // The dialog opens at the configured library path, and cancelling leaves the reader
            // and setting unchanged.
            if (_dialogService.ShowSelectFileDialog("Select Prior Model File", _priorFileFormats, out string result, _configurationService.LibraryPath))
            {
                try
                {
                    _clusterModelsVM.PriorModelReader = _clusterModelsBuilderFactory.CreatePriorFromFile(result);
                    _analysisResult.SetSetting("Viewer.ClusterGraph.PriorModel", result, GetGraphTypeSettingsCategory());
                }
                catch (Exception ex)
                {
                    _dialogService.ShowMessage(ex.Message, "Bad Model File", DialogButtons.Ok);
                }
            }
        }

        private void UseDefaultPrior()
        {
            _clusterModelsVM.PriorModelReader = GetDefaultPrior(true);
            // The setting is removed even when no default could be loaded and the reader was set
            // to null.
            _analysisResult.RemoveSetting("Viewer.ClusterGraph.PriorModel", GetGraphTypeSettingsCategory());
        }

        private void DisablePrior()
        {
            _clusterModelsVM.PriorModelReader = null;
            _analysisResult.SetSetting("Viewer.ClusterGraph.PriorModel", MODEL_NONE_SETTING, GetGraphTypeSettingsCategory());
        }

        private string GetGraphTypeSettingsCategory()
        {
            return _clusterGraphVM.GraphType.ToString();
        }

        /// <summary>
        /// Multi-allelic SNPs use their own parameter. For other SNPs "snp-priors-input-file" is
        /// tried first, and the genotyping-node variant is used only when that returns null,
        /// because ?? does not skip an empty string.
        /// </summary>
        public string GetPriorFilePath()
        {
            if (_clusterGraphVM.IsMultiAllelicSnp())
            {
                return _configurationReader.GetAnalysisParameter("multi-priors-input-file");
            }
            else
            {
                return _configurationReader.GetAnalysisParameter("snp-priors-input-file") ??
                    _configurationReader.GetAnalysisParameter("genotyping-node:snp-priors-input-file");
            }
        }

        private ClusterModelsBuilder GetDefaultPrior(bool showMessage)
        {
            var filePath = GetPriorFilePath();
            if (string.IsNullOrWhiteSpace(filePath))
            {
                if (showMessage)
                    _dialogService.ShowMessage("No Default Prior Model found.", null, DialogButtons.Ok);
                return null;
            }
            // A configured path that is missing on this machine is retried by file name alone in
            // the library folder, so "D:\old\p.models" becomes "<library>\p.models".
            if (!File.Exists(filePath))
            {
                filePath = Path.Combine(GetLibraryPath(), Path.GetFileName(filePath));
                if (!File.Exists(filePath))
                {
                    if (showMessage)
                        _dialogService.ShowMessage("The default prior model file cannot be found: " + Path.GetFileName(filePath) + ".", null, DialogButtons.Ok);
                    return null;
                }
            }
            // Each failure path returns null and shows a message only when showMessage is true.
            try
            {
                return _clusterModelsBuilderFactory.CreatePriorFromFile(filePath, "Default");
            }
            catch (Exception ex)
            {
                if (showMessage)
                    _dialogService.ShowMessage("An error occurred while loading default prior model file: " + ex.Message, null, DialogButtons.Ok);
                return null;
            }
        }
        private string GetLibraryPath()
        {
            return _libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName);
        }
    }
}
