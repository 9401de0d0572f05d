/*
 * View-model state for exporting results to Axchp files: the user chooses a probeset list and an
 * output folder. A list can come from a dropdown of names that the result's SNP list manager
 * supplies, or from a file picked on disk. Either way the choice ends up in SnpListFile. Picking
 * the output folder also saves it to the configuration's ExportPath, which the constructor reads
 * back as the starting folder. Changing a path clears the matching error flags, so a stale
 * validation message does not stay on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.FormatResults.AxchpExport
{
    internal class AxchpExportVm : BaseVM
    {
        private IDialogService _dialogService;
        private IConfigurationService _configurationService;

        private string _snpListFile;
        private string _selectedSnpList;
        private bool _isEnabledSelectedSamples;
        private bool _exportSelectedSamplesOnly;
        
        private bool _hasErrorSnpList;

        private List<string> _suitcaseSnpList;
        private string _outputFolder;
        private bool _hasErrorFolder;
        private bool _hasErrorFile;

        private readonly IAnalysisResult _result;
        private readonly SampleTableTabVM _sampleTableVm;
        public ICommand BrowseSnpListCommand { get; private set; }
        public ICommand BrowseOutputCommand { get; private set; }
        public ICommand ClearSnpListCommand { get; private set; }

        public string SnpListFile
        {
            get => _snpListFile;
            set
            {
                // The comparison ignores case, so re-entering the same path with different casing
                // raises no change and keeps any error flag. A null current value always lets the
                // new value through.
                if (_snpListFile != null && _snpListFile.Equals(value, StringComparison.InvariantCultureIgnoreCase)) return;
                
                _snpListFile = value;
                OnPropertyChanged(nameof(SnpListFile));

                // Any accepted new path clears the list error, including a path that was copied in
                // from SelectedSnpList.
                HasErrorSnpList = false;
            }
        }

        public string SelectedSnpList
        {
            get => _selectedSnpList;
            set
            {
                _selectedSnpList = value;
                OnPropertyChanged(nameof(SelectedSnpList));

                // A null or empty selection, such as the blank first dropdown entry, leaves
                // SnpListFile untouched. A real name is copied into SnpListFile, and that setter
                // resets HasErrorSnpList.
                if (!string.IsNullOrEmpty(value))
                {
                    SnpListFile = _selectedSnpList;
                }
            }
        }

        public bool IsEnabledSelectedSamples
        {
            get => _isEnabledSelectedSamples;
            set
            {
                _isEnabledSelectedSamples = value;
                OnPropertyChanged(nameof(IsEnabledSelectedSamples));
            }
        }

        public bool ExportSelectedSamplesOnly
        {
            get => _exportSelectedSamplesOnly;
            set
            {
                _exportSelectedSamplesOnly = value;
                OnPropertyChanged(nameof(ExportSelectedSamplesOnly));
            }
        }

        public bool HasErrorSnpList
        {
            get => _hasErrorSnpList;
            set
            {
                _hasErrorSnpList = value;
                OnPropertyChanged(nameof(HasErrorSnpList));
            }
        }

        public List<string> SnpList
        {
            get => _suitcaseSnpList;
            set
            {
                _suitcaseSnpList = value;
                OnPropertyChanged(nameof(SnpList));
            }
        }
        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                _outputFolder = value;
                OnPropertyChanged(nameof(OutputFolder));
                // A new folder invalidates both folder and file validation, so both flags are
                // reset here.
                HasErrorFolder = false;
                HasErrorFile = false;
            }
        }

        public bool HasErrorFolder
        {
            get => _hasErrorFolder;
            set
            {
                _hasErrorFolder = value;
                OnPropertyChanged(nameof(HasErrorFolder));
            }
        }

        public bool HasErrorFile
        {
            get => _hasErrorFile;
            set
            {
                _hasErrorFile = value;
                OnPropertyChanged(nameof(HasErrorFile));
            }
        }

        public AxchpExportVm(IDialogService dialogsvrService, IConfigurationService configurationService, IAnalysisResult result, SampleTableTabVM sampleTable)
        {
            _dialogService = dialogsvrService;
            _configurationService = configurationService;
            _result = result;
            _sampleTableVm = sampleTable;

            BrowseSnpListCommand = new GenericCommand(OnBrowseSnpListCommand, true);
            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand, true);
            ClearSnpListCommand = new GenericCommand(OnClearSnpListCommand, true);

            // Goes through the setter, so the error flags start cleared as a side effect.
            OutputFolder = _configurationService.ExportPath;

            SnpList = result.SNPListManager.GetAllSNPListNames(new HashSet<string>(){"Recommended.ps", "PolyHighResolution.ps", "MonoHighResolution.ps", "NoMinorHom.ps", "CallRateBelowThreshold.ps", "OffTargetVariant.ps" });
            string rec = Path.Combine("SNPolisher", "Recommended.ps");
            // On Windows this turns "SNPolisher\Recommended.ps" into "SNPolisher/Recommended.ps",
            // so the substring match works on list names written with forward slashes.
            rec = rec.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // If no name contains that fragment, FirstOrDefault yields null and the setter leaves
            // SnpListFile unset, so there is no default list.
            SelectedSnpList = SnpList.FirstOrDefault(s => StringExtensions.Contains(s, rec, StringComparison.InvariantCultureIgnoreCase));

            // The default is picked before sorting and padding. The null inserted after sorting
            // stays at index 0 as the empty dropdown choice. These in-place List edits raise no
            // change notification of their own.
            SnpList.Sort();
            SnpList.Insert(0, null);
        }

        public void OnBrowseSnpListCommand()
        {
            if (_dialogService.ShowSelectFileDialog(
                "Select ProbeSet List File",
                "All (*.ps,*.txt,*.tsv)|*.ps;*.txt;*.tsv|Probeset List (*.ps)|*.ps|Probeset List (*.txt)|*.txt|Probeset List (*.tsv)|*.tsv",
                out string tempFile))
            {
                // The path is stored first. Setting SelectedSnpList to null afterwards skips the
                // copy into SnpListFile, so the browsed file survives the dropdown reset.
                SnpListFile = tempFile;

                //unselect list name from dropdown
                SelectedSnpList = null;
            }
        }

        public void OnBrowseOutputCommand()
        {
            if (_dialogService.ShowSelectFolderDialog("Select output directory", out string selectedPath, _result.DirectoryPath))
            {
                OutputFolder = selectedPath;
                // Saving the folder to configuration makes the next export view start from it,
                // because the constructor reads ExportPath.
                _configurationService.ExportPath = OutputFolder;
            }
        }

        public void OnClearSnpListCommand()
        {
            // Clearing the file first is required, because a null SelectedSnpList never writes
            // SnpListFile and so cannot clear it.
            SnpListFile = null;

            //unselect list name from dropdown
            SelectedSnpList = null;
        }

        public void ExportAxchpFiles()
        {
            _dialogService.ShowMessage("Not implemented yet", "Export to Axchp file(s)");
        }
    }
}
