/*
 * Manages the special-SNPs file used by the cluster graph through three commands: pick a file, use
 * the default, or disable. Each command sets the reader on the shared cluster-models object and
 * the "Viewer.ClusterGraph.SpecialSNPs" setting, which, unlike the prior and posterior settings,
 * has no graph-type category. LoadSpecialSNPsFromSettings restores the saved choice: an empty
 * setting means the default, the none marker means no reader, and anything else is a path. The
 * default file comes from the "special-snps" APT XML parameter or, failing that, from the chip
 * type and the array type's library folder.
 */
using System;
using System.IO;
using System.Windows.Input;
using AGATHA_Resources;
using DataAccess.Services;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph.ClusterCommands
{
    public class SpecialSnpsCommandsVM
    {

        private const string MODEL_NONE_SETTING = "__none__";
        private readonly IClusterModelsVM _clusterModelsVM;
        private readonly ILibraryService _libraryService;
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ConfigurationReader _configurationReader;

        public ICommand SelectSpecialSNPsCommand { get; private set; }
        public ICommand UseDefaultSpecialSNPsCommand { get; private set; }
        public ICommand DisableSpecialSNPsCommand { get; private set; }


        public SpecialSnpsCommandsVM(IDialogService dialogService, ConfigurationReader configurationReader, IConfigurationService configurationService, IAnalysisResult analysisResult, ILibraryService libraryService, IClusterModelsVM clusterModelsVM)
        {
            _configurationReader = configurationReader;
            _configurationService = configurationService;
            _analysisResult = analysisResult;
            _libraryService = libraryService;
            _clusterModelsVM = clusterModelsVM;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Returns null for the none marker, after a failed load, or when no default is found. The
        /// default is looked up with showMessage false, so no dialog appears for a missing default.
        /// </summary>
        public SpecialSNPReader LoadSpecialSNPsFromSettings()
        {
            var specialSNPsPath = _analysisResult.GetSetting("Viewer.ClusterGraph.SpecialSNPs");
            SpecialSNPReader specialSNPsReader = null;
            if (string.IsNullOrWhiteSpace(specialSNPsPath))
            {
                specialSNPsReader = GetDefaultSpecialSNPs(false);
            }
            else if (specialSNPsPath != MODEL_NONE_SETTING)
            {
                TryAction(() =>
                {
                    // A saved path that is missing on disk is retried by file name in the library
                    // folder. The file name in the error label is the same in both cases.
                    if (!File.Exists(specialSNPsPath))
                    {
                        specialSNPsPath = Path.Combine(_libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName), Path.GetFileName(specialSNPsPath));
                    }
                    specialSNPsReader = new SpecialSNPReader(specialSNPsPath);
                }, "Loading Special SNPs (" + Path.GetFileName(specialSNPsPath) + ")");
            }
            return specialSNPsReader;
        }

        /// <summary>
        /// Turns any exception from the action into a message built from actionName, so the caller
        /// continues with whatever the action had set before it failed.
        /// </summary>
        private void TryAction(Action action, string actionName)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessage("An error occurred while " + actionName + ":\n" + ex.Message, null, DialogButtons.Ok, false);
            }
        }

        /// <summary>
        /// The command properties are null until this runs.
        /// </summary>
        public void Load()
        {

            SelectSpecialSNPsCommand     = new GenericCommand(SelectSpecialSNPs, true);
            UseDefaultSpecialSNPsCommand = new GenericCommand(UseDefaultSpecialSNPs, true);
            DisableSpecialSNPsCommand    = new GenericCommand(DisableSpecialSNPs, true);

        }

        private void SelectSpecialSNPs()
        {
            if (_dialogService.ShowSelectFileDialog("Select Special SNPs File", new[] { ".specialSNPs" }, out string result, _configurationService.LibraryPath))
            {
                try
                {
                    _clusterModelsVM.SpecialSNPsReader = new SpecialSNPReader(result);

                    // The setting is stored only after the reader was built, so a bad file leaves
                    // the previous setting in place.
                    _analysisResult.SetSetting("Viewer.ClusterGraph.SpecialSNPs", result);
                }
                catch (Exception ex)
                {
                    _dialogService.ShowMessage(ex.Message, null, DialogButtons.Ok);
                }
            }
        }

        private void UseDefaultSpecialSNPs()
        {
            _clusterModelsVM.SpecialSNPsReader = GetDefaultSpecialSNPs(true);
            _analysisResult.RemoveSetting("Viewer.ClusterGraph.SpecialSNPs");
        }

        private void DisableSpecialSNPs()
        {
            _clusterModelsVM.SpecialSNPsReader = null;
            _analysisResult.SetSetting("Viewer.ClusterGraph.SpecialSNPs", MODEL_NONE_SETTING);
        }

        private SpecialSNPReader GetDefaultSpecialSNPs(bool showMessage)
        {
            try
            {
                var filePath = _configurationReader.GetAPTXmlParameter("special-snps");
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    // Only the file name of the configured parameter is kept, and it is looked up
                    // in the library folder.
                    filePath = Path.Combine(_libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName), Path.GetFileName(filePath));
                    if (!File.Exists(filePath))
                        throw new FileNotFoundException("The file \"" + filePath + "\" cannot be found.");
                    return new SpecialSNPReader(filePath);
                }
                else if (!string.IsNullOrWhiteSpace(_analysisResult.ChipType))
                {
                    // For ChipType "X" the pattern "X*.specialSNPs" matches names such as
                    // "X.specialSNPs" or "X_r2.specialSNPs", and the first file Directory.GetFiles
                    // returns is used.
                    var fileName = _analysisResult.ChipType + "*.specialSNPs";
                    var libraryPath = _libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName);
                    if (string.IsNullOrEmpty(libraryPath) || string.IsNullOrWhiteSpace(libraryPath))
                        throw new Exception("The library folder for " + _analysisResult.ArrayTypePackageName + " doesn't exist.");
                    var files = Directory.GetFiles(libraryPath, fileName);
                    if (files.Length > 0)
                        return new SpecialSNPReader(files[0]);
                    throw new Exception("The default special snps file cannot be found: " + _analysisResult.ChipType + ".specialSNPs.");
                }
            }
            catch (Exception ex)
            {
                if (showMessage)
                {
                    _dialogService.ShowMessage("An error occurred while loading default special snps file: " + ex.Message, null, DialogButtons.Ok);
                }
            }
            // Reached both after a caught error and when neither the parameter nor ChipType is
            // set. The second case shows no message even when showMessage is true.
            return null;
        }
    }
}
