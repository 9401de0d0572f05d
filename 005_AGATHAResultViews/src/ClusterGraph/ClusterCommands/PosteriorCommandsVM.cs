/*
 * Offers the choice of posterior cluster model for a cluster graph as a list of named commands.
 * Each command swaps the model reader on the shared cluster-models object and records the choice
 * in the analysis settings. Load rebuilds the list with Default first, then Supplemental and OTV
 * only when their files exist in the analysis result, then Browse and None. Choices are stored
 * under a category taken from the cluster graph's type, so SetClusterGraph must be called before
 * any command runs. The default posterior also gets a location index from a binary cache file kept
 * in the analysis directory, which is created on first use.
 */
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using AGATHA_Resources;
using AGATHA_Library;

namespace AGATHA_ResultViews.ClusterGraph.ClusterCommands
{
    public class PosteriorCommandsVM
    {
        /// <summary>
        /// Stored instead of a path when posteriors are turned off, so that this choice differs
        /// from a missing setting, which means the default.
        /// </summary>
        private const string MODEL_NONE_SETTING = "__none__";
        private readonly IDialogService _dialogService;
        private readonly IAnalysisResult _analysisResult;
        private readonly ClusterModelsBuilderFactory _clusterModelsBuilderFactory;
        private readonly IClusterModelsVM _clusterModels;
        private ClusterGraphVM _clusterGraph;
        /// <summary>
        /// Extension filter for the Browse dialog; it is null until SetAllowedFileFormats is
        /// called.
        /// </summary>
        private string[] _allowedFileFormats;

        public ObservableCollection<NamedGenericCommand> CommandsCollection { get; }
        public string PosteriorsFileName { get; set; } = "AxiomGT1.snp-posteriors.txt";
        /// <summary>
        /// Both names are parts of the analysis result, and the cache path is also combined with
        /// DirectoryPath to open the file directly on disk.
        /// </summary>
        public string PosteriorsCacheFileName { get; set; } = @"AxiomAnalysisSuiteData\SnpPosteriorsFileCache.bin";

        public PosteriorCommandsVM(IDialogService dialogService, IAnalysisResult analysisResult, ClusterModelsBuilderFactory clusterModelsBuilderFactory, IClusterModelsVM clusterModels)
        {
            _dialogService = dialogService;
            _analysisResult = analysisResult;
            _clusterModelsBuilderFactory = clusterModelsBuilderFactory;
            _clusterModels = clusterModels;

            CommandsCollection = new ObservableCollection<NamedGenericCommand>();
        }

        public void SetClusterGraph(ClusterGraphVM clusterGraph)
        {
            _clusterGraph = clusterGraph;
        }

        public void Load()
        {
            CommandsCollection.Clear();
            CommandsCollection.Add(new NamedGenericCommand("Default", UseDefaultPosterior));
            if (_analysisResult.PartExists("PsClassificationSupplemental\\Supplemental.snp-posteriors.txt"))
                CommandsCollection.Add(new NamedGenericCommand("Supplemental", UseSupplementalPosteriorFromSuitecase));
            if (_analysisResult.PartExists(@"OTV_Caller\OTV.snp-posteriors.txt"))
            {
                _otvCommand = new NamedGenericCommand("OTV", UseOTVPosteriorFromSuitecase);
                CommandsCollection.Add(_otvCommand);
                // The position is saved so ShowOTVCommand can put the command back where it was.
                // With Supplemental present the order is Default 0, Supplemental 1, OTV 2, so the
                // index is 2; without Supplemental it is 1.
                _otvCommandIndex = CommandsCollection.IndexOf(_otvCommand);
            }
            CommandsCollection.Add(new NamedGenericCommand("Browse...", SelectPosterior));
            CommandsCollection.Add(new NamedGenericCommand("None", DisablePosterior));
        }

        private void UseDefaultPosterior()
        {
            _clusterModels.PosteriorModelReader = GetDefaultPosterior(true);
            // The default choice is marked by removing the setting rather than storing a value.
            // The setting is removed even when no default file exists and the reader becomes null.
            _analysisResult.RemoveSetting("Viewer.ClusterGraph.PosteriorModel", GetGraphTypeSettingsCategory());
        }

        internal ClusterModelsBuilder GetDefaultPosterior(bool showMessage)
        {
            if (_analysisResult.PartExists(PosteriorsFileName))
            {
                // The busy message and the process indicator are cleared in finally, so they end
                // both when the builder returns and when it throws; an exception still propagates
                // to the caller.
                try
                {
                    _dialogService.Message = "Loading Posterior File";
                    _dialogService.BeginProcess(false);
                    // GetDefaultLocationIndex is passed as a callback rather than called here.
                    return _clusterModelsBuilderFactory.CreatePosteriorFromStream("Default", PosteriorsFileName, _analysisResult.GetStreamByName(PosteriorsFileName, FileMode.Open, FileAccess.Read), GetDefaultLocationIndex);
                }
                finally
                {
                    _dialogService.Message = null;
                    _dialogService.EndProcess(false);
                }
            }
            if (showMessage)
                _dialogService.ShowMessage("No Default Posterior Model found.", null, DialogButtons.Ok, false);
            return null;
        }

        /// <summary>
        /// Reads the index from the binary cache when the cache exists. Otherwise it parses the
        /// whole posterior file, writes the cache, and returns an index over the freshly parsed
        /// data.
        /// </summary>
        private IProbabilitiesFileIndex GetDefaultLocationIndex()
        {
            if (_analysisResult.PartExists(PosteriorsCacheFileName))
            {
                try
                {
                    using (var reader = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, PosteriorsCacheFileName)))
                    {
                        return new BiAllelicProbabilitiesFileIndex(PosteriorFileHelper.ReadCache(reader.BaseStream));
                    }
                }
                catch
                {
                    // delete corrupt cache file
                    _analysisResult.RemoveFile(PosteriorsCacheFileName);
                    // No index is rebuilt in this call after a failed cache read. The next call
                    // finds no cache and parses the posterior file again.
                    return null;
                }
            }
            using (var reader = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, PosteriorsFileName)))
            {
                var data = PosteriorFileHelper.CacheAllSNPs(reader.BaseStream, true);
                // FileMode.Create overwrites any cache file already there.
                using (var stream = new FileStream(Path.Combine(_analysisResult.DirectoryPath, PosteriorsCacheFileName), FileMode.Create, FileAccess.Write))
                {
                    PosteriorFileHelper.WriteCache(data, stream);
                }
                return new BiAllelicProbabilitiesFileIndex(data);
            }
        }

        private void UseSupplementalPosteriorFromSuitecase()
        {
            LoadSuitcasePosteriorFile("Supplemental", @"PsClassificationSupplemental\Supplemental.snp-posteriors.txt");
        }

        private void UseOTVPosteriorFromSuitecase()
        {
            LoadSuitcasePosteriorFile("OTV", @"OTV_Caller\OTV.snp-posteriors.txt");
        }

        /// <summary>
        /// Shared by the Supplemental and OTV commands. The setting is written only after the
        /// reader is built, so a failed open or parse leaves the stored choice as it was and only
        /// shows the error.
        /// </summary>
        public void LoadSuitcasePosteriorFile(string name, string posteriorFileName)
        {
            try
            {
                var posteriorStream = _analysisResult.GetStreamByName(posteriorFileName, FileMode.Open, FileAccess.Read);
                _clusterModels.PosteriorModelReader = _clusterModelsBuilderFactory.CreatePosteriorFromStream(name, posteriorFileName, posteriorStream);
                _analysisResult.SetSetting("Viewer.ClusterGraph.PosteriorModel", posteriorFileName, GetGraphTypeSettingsCategory());
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessage("Unable to load posterior file:\n" + ex.Message, null, DialogButtons.Ok, false);
            }
        }

        private void SelectPosterior()
        {
            // A cancelled dialog changes nothing, and the chosen path is stored only if a model
            // builds from it.
            if (_dialogService.ShowSelectFileDialog("Select Posterior Model File", _allowedFileFormats, out var result))
            {
                try
                {
                    _clusterModels.PosteriorModelReader = _clusterModelsBuilderFactory.CreatePosteriorFromFile(result);
                    _analysisResult.SetSetting("Viewer.ClusterGraph.PosteriorModel", result, GetGraphTypeSettingsCategory());
                }
                catch (Exception ex)
                {
                    _dialogService.ShowMessage(ex.Message, "Bad Model File", DialogButtons.Ok, false);
                }
            }
        }

        private void DisablePosterior()
        {
            _clusterModels.PosteriorModelReader = null;
            _analysisResult.SetSetting("Viewer.ClusterGraph.PosteriorModel", MODEL_NONE_SETTING, GetGraphTypeSettingsCategory());
        }

        private string GetGraphTypeSettingsCategory()
        {
            return _clusterGraph.GraphType.ToString();
        }

        public void SetAllowedFileFormats(string[] allowedFormats)
        {
            _allowedFileFormats = allowedFormats;
        }

        private NamedGenericCommand _otvCommand;
        private int _otvCommandIndex;

        /// <summary>
        /// Does nothing when the last Load found no OTV file. Otherwise it reinserts the command at
        /// its saved index unless it is already listed, so repeated calls add no duplicate.
        /// </summary>
        public void ShowOTVCommand()
        {
            if (_otvCommand == null) return;
            if (!CommandsCollection.Contains(_otvCommand))
                CommandsCollection.Insert(_otvCommandIndex, _otvCommand);
        }

        public void HideOTVCommand()
        {
            if (_otvCommand == null) return;
            CommandsCollection.Remove(_otvCommand);
        }
    }
}
