/*
 * Holds the inputs of a reanalysis dialog and checks them before a run. The constructor fills the
 * posterior choices from the given file names and from the parts the batch holds, then picks the
 * first entry of each list. When regenerating SNP metrics, it also reads the ps2snp file from the
 * batch's configuration. If no posterior file is found, it reports the error and stops, leaving
 * the threshold settings and browse commands unset. The browse commands replace the current
 * choices. Validate checks batch-relative files through the analysis result and browsed files on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_AnalysisSetup;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.ReanalyzeSNPs
{
    /// <summary>
    /// The choices of a reanalysis from the probeset tab (Regenerate SNP Metrics, Run PS
    /// Supplemental, Run OTV Caller): the posterior files to start from, the ps2snp file, the
    /// thresholds and, for the OTV caller, the probeset list.
    /// </summary>
    public class ReanalyzeSNPsDialogVM : BaseVM
    {
        public const string DefaultPosteriorName = "Default";
        public const string SupplementalPosteriorName = "Supplemental";
        public const string OtvPosteriorName = "OTV";
        public const string BrowsePosteriorName = "Browse...";
        /// <summary>
        /// These part paths are relative to the batch folder, so they are looked up with PartExists
        /// and are told apart from browsed files because they are not rooted.
        /// </summary>
        public const string SupplementalPosteriorPart = @"PsClassificationSupplemental\Supplemental.snp-posteriors.txt";
        public const string OtvPosteriorPart = @"OTV_Caller\OTV.snp-posteriors.txt";

        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly WorkflowMode _workflowMode;
        private Pair<string, string> _currentPosteriorFile;
        private Pair<string, string> _currentMultiPosteriorFile;
        private string _psToSnpFilePath;
        private string _pidFilePath;
        private bool _isRunPsSupplementalSel;
        private bool _isUseSSPsSel;

        /// <param name="posteriorFileName">The batch's biallelic posterior file name, empty when the batch has none.</param>
        /// <param name="multiPosteriorFileName">The batch's multi-allelic posterior file name, empty when the batch has none.</param>
        public ReanalyzeSNPsDialogVM(IAnalysisResult analysisResult, IDialogService dialogService, ILibraryService libraryService,
            IConfigurationService configurationService, WorkflowMode workflowMode, string posteriorFileName, string multiPosteriorFileName)
        {
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            // _workflowMode must be set before the lists are filled, because
            // IsRegenerateSnpMetrics and IsOtvCaller read it. With a null mode both are false, so
            // only the default posterior and, if present, the supplemental one are offered.
            _workflowMode = workflowMode;

            PosteriorFiles = new ObservableCollection<Pair<string, string>>();
            if (!string.IsNullOrEmpty(posteriorFileName))
                PosteriorFiles.Add(new Pair<string, string>(DefaultPosteriorName, posteriorFileName));
            // The supplemental posterior is offered in every mode except SNP metric regeneration,
            // and only if the batch contains it; the OTV posterior is offered only in OTV caller
            // mode.
            if (!IsRegenerateSnpMetrics && analysisResult.PartExists(SupplementalPosteriorPart))
                PosteriorFiles.Add(new Pair<string, string>(SupplementalPosteriorName, SupplementalPosteriorPart));
            if (IsOtvCaller && analysisResult.PartExists(OtvPosteriorPart))
                PosteriorFiles.Add(new Pair<string, string>(OtvPosteriorName, OtvPosteriorPart));

            MultiPosteriorFiles = new ObservableCollection<Pair<string, string>>();
            // Multi-allelic posteriors are offered only when regenerating SNP metrics; in other
            // modes this list stays empty and CurrentMultiPosteriorFile stays null.
            if (IsRegenerateSnpMetrics && !string.IsNullOrEmpty(multiPosteriorFileName))
                MultiPosteriorFiles.Add(new Pair<string, string>(DefaultPosteriorName, multiPosteriorFileName));

            // Returning here leaves ThresholdSettings, both current files and all four commands
            // null, so callers should check HasError before showing or using the dialog.
            if (PosteriorFiles.Count == 0 && MultiPosteriorFiles.Count == 0)
            {
                HasError = true;
                dialogService.ShowMessage("No posterior file was found in the batch.", workflowMode?.DisplayName, DialogButtons.Ok);
                return;
            }
            // Set through the fields rather than the properties, so no change notification is
            // raised during construction; each is null when its list is empty.
            _currentPosteriorFile = PosteriorFiles.FirstOrDefault();
            _currentMultiPosteriorFile = MultiPosteriorFiles.FirstOrDefault();

            if (IsRegenerateSnpMetrics)
            {
                // Finds the probeset_genotyping step and its ps2snp-file entry, both by name
                // ignoring case. If the configuration, the step or the entry is missing, the path
                // stays null and Validate skips it.
                var step = analysisResult.GetAnalysisConfiguration()?.Steps
                    .FirstOrDefault(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase));
                _psToSnpFilePath = step?.AnalysisFiles
                    .FirstOrDefault(f => f.Name.Equals("ps2snp-file", StringComparison.OrdinalIgnoreCase))?.FileName;
            }

            if (!IsOtvCaller)
            {
                ThresholdSettings = new ThresholdSettingsVM(dialogService, configurationService, libraryService,
                    new ViewProperty<IArrayType>(libraryService.GetArrayByPackage(analysisResult.ArrayTypePackageName)),
                    new ViewProperty<WorkflowMode>(workflowMode), new ViewProperty<IAnalysisResult>(analysisResult), true,
                    new ObservableCollection<WorkflowMode> { workflowMode });
            }

            // Each browse command assigns what its helper returns, which is the current value when
            // the dialog is cancelled, so cancelling keeps the existing choice.
            BrowsePosteriorCommand = new GenericCommand(() => CurrentPosteriorFile = Browse("Select Posterior File", CurrentPosteriorFile, PosteriorFiles), true);
            BrowseMultiPosteriorCommand = new GenericCommand(() => CurrentMultiPosteriorFile = Browse("Select Multi-allelic Posterior File", CurrentMultiPosteriorFile, MultiPosteriorFiles), true);
            BrowsePsToSnpCommand = new GenericCommand(() => PsToSnpFilePath = BrowseFile("Select ps2snp File", PsToSnpFilePath), true);
            BrowsePidFileCommand = new GenericCommand(() => PidFilePath = BrowseFile("Select ProbeSet List File", PidFilePath), true);
        }

        public bool HasError { get; }

        public bool IsRegenerateSnpMetrics => _workflowMode != null && _workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics);

        public bool IsOtvCaller => _workflowMode != null && _workflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls);

        /// <summary>
        /// Name and file of each posterior model to choose from; a file of the batch is named
        /// relative to the batch folder, a browsed one by its full path.
        /// </summary>
        public ObservableCollection<Pair<string, string>> PosteriorFiles { get; }

        public ObservableCollection<Pair<string, string>> MultiPosteriorFiles { get; }

        public Pair<string, string> CurrentPosteriorFile
        {
            get { return _currentPosteriorFile; }
            set { SetField(ref _currentPosteriorFile, value); }
        }

        public Pair<string, string> CurrentMultiPosteriorFile
        {
            get { return _currentMultiPosteriorFile; }
            set { SetField(ref _currentMultiPosteriorFile, value); }
        }

        public string PsToSnpFilePath
        {
            get { return _psToSnpFilePath; }
            set { SetField(ref _psToSnpFilePath, value); }
        }

        /// <summary>
        /// The probesets the OTV caller runs on; empty runs it on all.
        /// </summary>
        public string PidFilePath
        {
            get { return _pidFilePath; }
            set { SetField(ref _pidFilePath, value); }
        }

        public bool IsRunPsSupplementalSel
        {
            get { return _isRunPsSupplementalSel; }
            set { SetField(ref _isRunPsSupplementalSel, value); }
        }

        public bool IsUseSSPsSel
        {
            get { return _isUseSSPsSel; }
            set { SetField(ref _isUseSSPsSel, value); }
        }

        /// <summary>
        /// The thresholds to classify with; null for the OTV caller, which uses the batch's.
        /// </summary>
        public ThresholdSettingsVM ThresholdSettings { get; }

        public ICommand BrowsePosteriorCommand { get; }

        public ICommand BrowseMultiPosteriorCommand { get; }

        public ICommand BrowsePsToSnpCommand { get; }

        public ICommand BrowsePidFileCommand { get; }

        /// <summary>
        /// A posterior file must be chosen, and every file given outside the batch must exist.
        /// </summary>
        public bool Validate(out string error)
        {
            error = null;
            // The checks run in order and only the first failure is reported. A null choice passes
            // FileExists, so a missing multi-allelic file is not an error when a biallelic one is
            // chosen: CurrentPosteriorFile set with CurrentMultiPosteriorFile null goes on to the
            // ps2snp check.
            if (CurrentPosteriorFile == null && CurrentMultiPosteriorFile == null)
                error = "Please select a posterior file.";
            else if (!FileExists(CurrentPosteriorFile) || !FileExists(CurrentMultiPosteriorFile))
                error = "The selected posterior file does not exist.";
            else if (!string.IsNullOrWhiteSpace(PsToSnpFilePath) && !File.Exists(PsToSnpFilePath))
                error = "The ps2snp file does not exist.\n" + PsToSnpFilePath;
            else if (!string.IsNullOrWhiteSpace(PidFilePath) && !File.Exists(PidFilePath))
                error = "The ProbeSet list file does not exist.\n" + PidFilePath;
            return error == null;
        }

        private bool FileExists(Pair<string, string> posterior)
        {
            if (posterior == null)
                return true;
            // A rooted path is a browsed file and is checked on disk; any other path is a part of
            // the batch and is checked through the analysis result.
            return Path.IsPathRooted(posterior.Item2) ? File.Exists(posterior.Item2) : _analysisResult.PartExists(posterior.Item2);
        }

        private Pair<string, string> Browse(string title, Pair<string, string> current, ObservableCollection<Pair<string, string>> choices)
        {
            string fileName;
            if (!_dialogService.ShowSelectFileDialog(title, new[] { "txt" }, out fileName))
                return current;
            // Each list keeps at most one "Browse..." entry. The first browse adds it, and later
            // browses overwrite its file in place, so browsing twice leaves one entry holding the
            // second file.
            var browsed = choices.FirstOrDefault(c => c.Item1 == BrowsePosteriorName);
            if (browsed == null)
            {
                browsed = new Pair<string, string>(BrowsePosteriorName, fileName);
                choices.Add(browsed);
            }
            browsed.Item2 = fileName;
            return browsed;
        }

        private string BrowseFile(string title, string current)
        {
            string fileName;
            // Unlike the posterior browse, this adds nothing to any list; the dialog offers txt
            // and ps files.
            return _dialogService.ShowSelectFileDialog(title, new[] { "txt", "ps" }, out fileName) ? fileName : current;
        }
    }
}
