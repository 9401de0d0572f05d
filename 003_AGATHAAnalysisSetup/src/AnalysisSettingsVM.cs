/*
 * Turns an analysis configuration into editable steps of file parameters for the current array
 * type, and lets the user pick, restore, check and save configurations. Reload runs from the
 * constructor and on every array type change. It fills Configurations from library defaults (with
 * added external parameters), profile configurations and an optional reanalysis entry from the
 * input suitcase, then picks a selection. Setting SelectedTuple rebuilds Steps through
 * GenerateSteps and reports the configuration through the owner's delegate. Each parameter keeps
 * Previous* values: Restore rolls back to them, Save and OnSave advance them, and HasChanged is
 * measured against them. Two ignore flags mute the selection and per-file handlers during bulk
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using ICommand = System.Windows.Input.ICommand;

namespace AGATHA_AnalysisSetup
{
    //The view-model of AnalysisSettings
    public class AnalysisSettingsVM : SettingsPanelVM
    {
        #region Arguments And Delegate

        /// <summary>
        /// Owner callback. It receives the configuration that was just selected or applied, and
        /// null when Reload finds no array type.
        /// </summary>
        public delegate void AnalysisSettingsConfigChanged(IAnalysisConfiguration config);

        #endregion Arguments And Delegate

        #region Members

        /// <summary>
        /// Set while ApplyConfiguration and Restore assign many values. This keeps
        /// OnAnalysisFileValueChanged from loading an arg file's parameters over the values being
        /// written.
        /// </summary>
        private bool _ignoreFileValueChanged;

        /// <summary>
        /// While set, a SelectedTuple change neither regenerates Steps nor calls the owner. It is
        /// raised while Reload empties the list and for the whole of Save, so OnSave can reselect
        /// without replacing the edited step view-models.
        /// </summary>
        private bool _ignoreCurrentConfigurationChanged;

        /// <summary>
        /// CN analysis XMLs for the current array type, refilled by Reload. GenerateSteps uses them
        /// as the choice list for both cn-arg-file and ps-summarisation-arg-file.
        /// </summary>
        private List<APTAnalysisXML> _cnanalysisXmls;

        private Pair<string, IAnalysisConfiguration> _selectedTuple;

        private readonly AnalysisSettingsConfigChanged _analysisConfigChanged;

        #endregion Members

        #region Properties

        public ICommand SaveAsCommand { get; private set; }

        public ICommand RestoreCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Null once Reload finds no array type. Otherwise it is a list, empty until a selected
        /// configuration generates steps. The setter raises the change notification so the view
        /// rebinds.
        /// </summary>
        public List<StepVM<FileParameterVM>> Steps
        {
            get
            {
                return _steps;
            }
            private set
            {
                _steps = value;
                OnPropertyChanged("Steps");
            }
        }

        /// <summary>
        /// Each entry pairs a display name (Item1) with its configuration (Item2). Save finds
        /// entries by Item1 and replaces Item2 in place.
        /// </summary>
        public ObservableCollection<Pair<string, IAnalysisConfiguration>> Configurations { get; }

        /// <summary>
        /// When true, Reload selects the entry named ReanalysisConfigname instead of the profile's
        /// last-used configuration file.
        /// </summary>
        public bool IsReanalysis { get; set; }

        public Pair<string, IAnalysisConfiguration> SelectedTuple
        {
            get { return _selectedTuple; }
            set
            {
                // Reassigning an equal pair does nothing, so steps are not rebuilt and unsaved
                // edits survive. While nothing is selected, every assignment goes through,
                // including null.
                if (_selectedTuple != null && _selectedTuple.Equals(value))
                    return;

                _selectedTuple = value;
                // Both names are raised because CurrentConfiguration is read straight from the
                // selected pair.
                OnPropertyChanged("CurrentConfiguration", "SelectedTuple");
                OnCurrentConfigurationChanged();
            }
        }

        /// <summary>
        /// Null when nothing is selected. Callers such as GetCurrentConfig(true) pass that null on.
        /// </summary>
        public IAnalysisConfiguration CurrentConfiguration { get { return _selectedTuple?.Item2; } }

        /// <summary>
        /// Starts as an empty list so that HasChanged and the step loops work before the first
        /// Reload.
        /// </summary>
        private List<StepVM<FileParameterVM>> _steps = new List<StepVM<FileParameterVM>>(0);

        public bool HasChanged
        {
            get
            {
                // Only visible steps count. An edited parameter in a hidden step leaves this
                // false, and a null Steps yields false.
                return Steps?.Where(s => s.IsVisible).Any(s => s.Parameters.Any(p => p.HasChanged)) ?? false;
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Configurations must exist before Reload runs at the end of the constructor, because
        /// Reload clears and refills it.
        /// </summary>
        public AnalysisSettingsVM(IDialogService dialogService, IConfigurationService configService,
            ILibraryService libraryService, ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode,
            ViewProperty<IAnalysisResult> inputSuitcase,AnalysisSettingsConfigChanged analysiConfigChangedFunct)
            : base(dialogService, configService, libraryService, arrayType, workflowMode, inputSuitcase)
        {
            _analysisConfigChanged = analysiConfigChangedFunct;
            // Both save commands go through Save. Save(false) redirects to Save As when the
            // selection has no file or has a reserved name.
            RestoreCommand = new GenericCommand(Restore, true);
            SaveCommand = new GenericCommand(() => Save(false), true);
            SaveAsCommand = new GenericCommand(() => Save(true), true);

            Configurations = new ObservableCollection<Pair<string, IAnalysisConfiguration>>();
            Reload();
        }

        /// <summary>
        /// Overload resolution decides which GenerateSteps runs. A string argument picks this one,
        /// which returns a blank configuration at that path. An IAnalysisConfiguration argument, or
        /// no argument at all, picks the list-returning overload below.
        /// </summary>
        private IAnalysisConfiguration GenerateSteps(string path)
        {
            return AnalysisConfiguration.CreateBlankAnalysisConfiguration(path, CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Builds one StepVM per configuration step and one FileParameterVM per analysis file. Each
        /// parameter is wired to the browse and value-changed handlers, and its FileNames choice
        /// list is filled according to its name. With no array type the result is empty. With a
        /// null config, a blank configuration for the array type is used instead.
        /// </summary>
        private List<StepVM<FileParameterVM>> GenerateSteps(IAnalysisConfiguration config = null)
        {
            if (CurrentArrayType == null)
                return new List<StepVM<FileParameterVM>>(0);

            // The blank configuration is built from the array type's name and folder, so a null
            // argument still yields the full default set of steps.
            config = config ?? AnalysisConfiguration.CreateBlankAnalysisConfiguration(string.Empty, CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);

            // Creating a blank configuration can itself return null. That is treated the same as
            // having no array type.
            if (config == null)
                return new List<StepVM<FileParameterVM>>(0);
            var steps = new List<StepVM<FileParameterVM>>(config.Steps.Count);

            foreach (var step in config.Steps)
            {
                var tempStep = new StepVM<FileParameterVM>(step.Name, step.Display,
                    step.Visible, step.WorkflowKeys != null ? new HashSet<string>(step.WorkflowKeys) : null);

                foreach (var file in step.AnalysisFiles)
                {
                    var tempParam = new FileParameterVM(file, step.Name, OnAnalysisFileBrowse, OnAnalysisFileValueChanged);
                    // An arg-file with a "list" control is offered the file names in the array
                    // type folder. Any other arg-file is offered the file names of the library's
                    // analysis XMLs filtered by its extensions. Either way, only bare names are
                    // stored.
                    if (file.Name.EqualsOrdinalIngnorCase("arg-file"))
                    {
                        if (!string.IsNullOrEmpty(tempParam?.ControlType) && tempParam.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            var files = new HashSet<string>();
                            if (!string.IsNullOrEmpty(tempParam.Extensions))
                            {
                                // Extensions is read as comma-separated search patterns. For
                                // example, "*.a,*.b" becomes "*.a" and "*.b", and each is matched
                                // against the top level of the array folder only. The set drops
                                // names that match more than one pattern.
                                var extensions = tempParam.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var extension in extensions)
                                {
                                    var filesWithSpecifiedExtention = Directory.GetFiles(CurrentArrayType.Path, extension);
                                    foreach (var fileNameWithExtension in filesWithSpecifiedExtention)
                                    {
                                        files.Add(Path.GetFileName(fileNameWithExtension));
                                    }
                                }
                            }
                            tempParam.FileNames = files.ToList();
                        }
                        else
                        {
                            var analysisXmls = _libraryService.GetAnalysisXMLs(CurrentArrayType, file.Extensions);
                            tempParam.FileNames = analysisXmls.Select(x => Path.GetFileName(x.FilePath)).ToList();
                        }
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("cn-arg-file"))
                    {
                        tempParam.FileNames = _cnanalysisXmls.Select(x => Path.GetFileName(x.FilePath)).ToList();
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("ps-summarisation-arg-file"))
                    {
                        tempParam.FileNames = _cnanalysisXmls.Select(x => Path.GetFileName(x.FilePath)).ToList();
                    }
                    else if (file.Name.EqualsOrdinalIngnorCase("reference-file"))
                    {
                        // Unlike the other lists, reference-file choices are full paths, searched
                        // recursively. The configured name is matched against them after a bare
                        // name has been joined to the array folder. For example, "x.cn_models" is
                        // compared case-insensitively with the array folder path plus
                        // "x.cn_models". With no match, Value stays null.
                        tempParam.FileNames = Directory.GetFiles(CurrentArrayType.Path, "*.cn_models", SearchOption.AllDirectories).ToList();
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            var filePath = file.FileName;
                            if (string.IsNullOrEmpty(Path.GetDirectoryName(file.FileName)))
                                filePath = Path.Combine(CurrentArrayType.Path, file.FileName);
                            tempParam.Value = tempParam.FileNames.FirstOrDefault(s => s.Equals(filePath, StringComparison.OrdinalIgnoreCase));
                            // The resolved value becomes the baseline for Restore and HasChanged,
                            // so resolving it does not count as an edit.
                            tempParam.PreviousValue = tempParam.Value;
                            tempParam.IsPreviousInbred = tempParam.IsInbred;
                            tempParam.PreviousParameterValue = tempParam.ParameterValue;
                        }
                    }
                    else
                    {
                        // For genotypes and read-inbred, the hint/inbred flags and display
                        // attributes are copied from the file model onto the view-model. These two
                        // name checks are ordinal and case-sensitive, unlike the rest of this
                        // method.
                        if (file.IsInbred || file.IsHint)
                        {
                            if (file.Name.Equals("genotypes") || file.Name.Equals("read-inbred"))
                            {
                                tempParam.IsPreviousInbred = file.IsInbred;
                                tempParam.IsHint = file.IsHint;
                                tempParam.IsInbred = file.IsInbred;
                                tempParam.IsHintOrInbred = file.IsHintOrInbred;
                                tempParam.Value = file.FileName;
                                tempParam.IsVisible = file.Visible;
                                tempParam.Extensions = file.Extensions;
                                tempParam.Required = file.Required;
                                tempParam.Enabled = file.Enabled;
                                tempParam.PreviousParameterValue = file.ParameterValue.ToString();
                            }
                        }
                        // A bare file name is looked up in the array folder. A path that includes
                        // a directory is checked as given.
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            var filePath = file.FileName;
                            if (string.IsNullOrEmpty(Path.GetDirectoryName(file.FileName)))
                                filePath = Path.Combine(CurrentArrayType.Path, file.FileName);

                            // A missing input file is cleared on both the configuration and the
                            // view-model when the parameter is visible. The two posteriors output
                            // parameters are exempt, since they name files that are written rather
                            // than read.
                            if (!File.Exists(filePath) && tempParam.IsVisible &&
                                !tempParam.Name.EqualsOrdinalIngnorCase("snp-posteriors-output-file") && !tempParam.Name.EqualsOrdinalIngnorCase("genotyping-node:snp-posteriors-output-file"))
                            {
                                file.FileName = null;
                                tempParam.Value = null;
                                tempParam.PreviousValue = null;
                            }
                        }
                        // Any other parameter with a "list" control gets the same folder scan as
                        // arg-file: bare names matching each comma-separated pattern.
                        if (!string.IsNullOrEmpty(tempParam?.ControlType) && tempParam.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            var files = new HashSet<string>();
                            if (!string.IsNullOrEmpty(tempParam.Extensions))
                            {
                                var extensions = tempParam.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var extension in extensions)
                                {
                                    var filesWithSpecifiedExtention = Directory.GetFiles(CurrentArrayType.Path, extension);
                                    foreach (var fileNameWithExtension in filesWithSpecifiedExtention)
                                    {
                                        files.Add(Path.GetFileName(fileNameWithExtension));
                                    }
                                }
                            }
                            tempParam.FileNames = files.ToList();
                        }
                    }

                    // The configured name is added to the choice list when it is not already
                    // there, so the current value stays selectable. For example, choices ["a.xml"]
                    // with FileName "b.xml" become ["a.xml", "b.xml"].
                    if (tempParam.FileNames != null && tempParam.FileNames.FirstOrDefault(s => s.Equals(file.FileName, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        tempParam.FileNames.Add(file.FileName);
                    }
                    tempStep.Parameters.Add(tempParam);
                }

                steps.Add(tempStep);
            }
            return steps;
        }

        /// <summary>
        /// A new array type invalidates every configuration and choice list, so everything is
        /// reloaded.
        /// </summary>
        protected override void OnArrayTypeChanged()
        {
            base.OnArrayTypeChanged();
            Reload();
        }

        /// <summary>
        /// Order matters here. The CN list and Configurations are cleared first, then Steps is
        /// reset, then configurations are loaded and one is selected (which generates steps).
        /// Visibility and expansion are applied only after that.
        /// </summary>
        public void Reload()
        {
            _cnanalysisXmls = new List<APTAnalysisXML>();
            _ignoreCurrentConfigurationChanged = true;
            // Clearing runs with the ignore flag set, so any selection change it causes does not
            // regenerate steps for a configuration that is going away.
            ResourcesUtils.ClearObservableCollection(Configurations);
            _ignoreCurrentConfigurationChanged = false;

            Steps = new List<StepVM<FileParameterVM>>(0);
            if (CurrentArrayType == null)
            {
                // With no array type, Steps becomes null rather than empty, and the owner is told
                // that no configuration exists.
                Steps = null;
                _analysisConfigChanged?.Invoke(null);
                return;
            }

            _cnanalysisXmls.AddRange(_libraryService.GetCnAnalysisXMLs(CurrentArrayType));
            var lastUsed = LoadConfigurations();

            // In reanalysis mode the suitcase entry is matched by name. Otherwise the last-used
            // entry is matched by ConfigPath. If neither is found, nothing new is selected and
            // Steps stays empty. Without a last-used value, the first entry is selected; defaults
            // sort first.
            if (IsReanalysis || !string.IsNullOrWhiteSpace(lastUsed))
            {
                var lastUsedConfig = IsReanalysis ? Configurations.FirstOrDefault(c => c.Item2 != null && c.Item2.Name.EqualsOrdinalIngnorCase(ReanalysisConfigname))
                    : Configurations.FirstOrDefault(c => c.Item2 != null && c.Item2.ConfigPath.EqualsOrdinalIngnorCase(lastUsed));

                if (lastUsedConfig != null)
                    SelectedTuple = lastUsedConfig;
            }
            else
            {
                if (Configurations.FirstOrDefault() != null)
                    SelectedTuple = Configurations.FirstOrDefault();

                // ApplyConfiguration runs after the selection has generated steps. It writes the
                // configuration's file names into those steps, resets their baselines and calls
                // the owner again. With no entries it receives null.
                ApplyConfiguration(Configurations.FirstOrDefault()?.Item2);
            }

            ShowOrHideSteps();
            OnPropertyChanged("HasChanged");
        }

        /// <summary>
        /// Adds entries to Configurations without clearing it; Reload clears it beforehand. Returns
        /// the profile's last-used configuration path for the current package, which may be null or
        /// blank.
        /// </summary>
        public string LoadConfigurations()
        {
            var baseConfigs = _libraryService.GetDefaultAnalysisConfigs(CurrentArrayType);

            var allConfigs = AddExternalConfigurationParameters(baseConfigs);
            
            allConfigs.AddRange(_configService.GetProfileAnalysisConfigs(CurrentArrayType));

            var lastUsed = _configService.GetCurrentProfileSetting("last.analysis.config.file", CurrentArrayType.PackageName);

            // OrderByDescending is stable, so defaults come first and each group stays sorted by
            // name. For example, profile "B", default "Z" and default "A" become A, Z, B. The
            // suitcase entry is added after them.
            foreach (var config in allConfigs.OrderBy(c => c.Name).OrderByDescending(c => c.IsDefault))
            {
                var item = new Pair<string, IAnalysisConfiguration>(config.Name, config);
                Configurations.Add(item);
            }

            LoadSuitcaseConfig();

            return lastUsed;
        }

        /// <summary>
        /// Passes the configurations, and a template file in the application directory, to
        /// ExternalAnalysisConfiguration.AddAnalysisFiles. The callback then ticks two
        /// probeset_genotyping files according to the RVC and plate-norm settings for this array
        /// type. Those name checks are case-sensitive.
        /// </summary>
        private List<AnalysisConfiguration> AddExternalConfigurationParameters(IEnumerable<AnalysisConfiguration> origConfigs)
        {
            var annotationFile = _libraryService.GetAnnotationFile(CurrentArrayType.PackageName, CurrentArrayType.ArrayTypeName);
            var enableRVC = ExternalAnalysisConfiguration.RVCEnabled(_configService, CurrentArrayType.ArrayTypeName, annotationFile);
            var enablePlateNorm = ExternalAnalysisConfiguration.PlateNormEnabled(_configService, CurrentArrayType.ArrayTypeName);
            var templatePath = Path.Combine(_configService.ApplicationDirectory, @"rvc-template.json");
            var altered = ExternalAnalysisConfiguration.AddAnalysisFiles(origConfigs, templatePath, (stepName, af) =>
            {
                if (stepName.Equals("probeset_genotyping"))
                {
                    if (af.Name.Equals("do-rare-het-adjustment"))
                    {
                        af.IsChecked = enableRVC;
                    }
                    else if (af.Name.Equals("do-plate-norm"))
                    {
                        af.IsChecked = enablePlateNorm;
                    }
                }
            });

            // The result is copied into a list because callers use AddRange on it or take First
            // from it.
            return altered.ToList();
        }

        /// <summary>
        /// Sets each step's IsVisible from the current workflow mode, then reloads its expanded
        /// state. Without steps it does nothing. Without a workflow mode every step is hidden. A
        /// keyed mode shows only steps whose keys contain the workflow name and whose own Visible
        /// flag is set.
        /// </summary>
        private void ShowOrHideSteps()
        {
            if (Steps == null || Steps.Count == 0)
                return;
            if (WorkflowMode.Property == null && Steps.Count > 0)
            {
                foreach (var step in Steps)
                    step.IsVisible = false;
                return;
            }

            if (WorkflowMode.Property == null) return;

            if (WorkflowMode.Property.HasWorkflowKeys)
            {
                var hasMatch = false;
                // Steps without keys are left untouched on this path. Only steps that carry keys
                // are tested against the workflow name.
                foreach (var step in Steps.Where(step => step.WorkflowKeys != null))
                {

                    hasMatch = true;
                    step.IsVisible = step.WorkflowKeys.Contains(WorkflowMode.Property.WorkflowName) && step.Visible;
                }
                // If the mode has keys but no step does, control falls through. There all three
                // flags stay false because the mode has keys, so the switch hides every step.
                if (hasMatch)
                {
                    LoadProfileBasedSettingsForAnalysisExpandedParameters();
                    return;
                }
            }



            // Legacy mapping: FULL shows GTYPING and CN_GTYPING. CNGENO and CNARRAY show
            // CN_GTYPING. PROBEGENO shows GTYPING. Every mode shows the CNARRAY step only when
            // ArrayCategory is non-empty. Any other step type is hidden by the default case.
            var anaStepVisible = false;
            var cnStepVisible = false;
            var cnarrayStepVisible = false;
            if (WorkflowMode.Property != null && !WorkflowMode.Property.HasWorkflowKeys)
            {
                if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.FULL))
                {
                    anaStepVisible = true;
                    cnStepVisible = true;
                    cnarrayStepVisible = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CNGENO))
                {
                    cnStepVisible = true;
                    cnarrayStepVisible = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.PROBEGENO))
                {
                    anaStepVisible = true;
                    cnarrayStepVisible = !string.IsNullOrEmpty(ArrayCategory);
                }
                else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CNARRAY))
                {
                    cnStepVisible = true;
                    cnarrayStepVisible = !string.IsNullOrEmpty(ArrayCategory);
                }
            }

            foreach (var step in Steps)
            {
                switch (Step.GetLegacyName(step.StepName))
                {
                    case StepEnum.GTYPING:
                        step.IsVisible = anaStepVisible;
                        break;
                    case StepEnum.CN_GTYPING:
                        step.IsVisible = cnStepVisible;
                        break;
                    case StepEnum.CNARRAY:
                        step.IsVisible = cnarrayStepVisible;
                        break;
                    default:
                        step.IsVisible = false;
                        break;
                }
            }
            LoadProfileBasedSettingsForAnalysisExpandedParameters();
        }

        /// <summary>
        /// Selection handler. It rebuilds the steps from the selected configuration and notifies
        /// the owner. Visibility is not applied here; Reload and the Save As path call
        /// ShowOrHideSteps afterwards.
        /// </summary>
        private void OnCurrentConfigurationChanged()
        {
            if (_ignoreCurrentConfigurationChanged) return;
            Steps = GenerateSteps(CurrentConfiguration);
            _analysisConfigChanged?.Invoke(CurrentConfiguration);
        }

        /// <summary>
        /// Copies the configuration's file names into existing parameters matched by step name and
        /// then parameter name, and sets each as the new baseline. A null config clears every value
        /// and baseline, and switches hint/inbred parameters back to hint. Steps absent from the
        /// view-models are skipped.
        /// </summary>
        public void ApplyConfiguration(IAnalysisConfiguration config)
        {
            _ignoreFileValueChanged = true;

            if (config == null)
            {
                foreach (var step in Steps)
                    foreach (var p in step.Parameters)
                    {
                        p.PreviousValue = null;
                        p.Value = null;
                        if (p.IsHintOrInbred)
                        {
                            p.IsHint = true;
                            p.IsInbred = false;
                        }
                    }
            }
            else
            {
                foreach (var step in config.Steps)
                {
                    var tempStep = Steps.FirstOrDefault(s => s.StepName.EqualsOrdinalIngnorCase(step.Name));
                    if (tempStep == null) continue;

                    foreach (var file in step.AnalysisFiles)
                    {
                        var param = tempStep.Parameters.FirstOrDefault(
                            p => p.Name.EqualsOrdinalIngnorCase(file.Name));

                        if (!string.IsNullOrEmpty(param?.ControlType) && param.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(param.Extensions))
                            {
                                var extensions = param.Extensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var files = new HashSet<string>();
                                foreach (var extension in extensions)
                                {
                                    var filesWithSpecifiedExtention = Directory.GetFiles(CurrentArrayType.Path, extension);
                                    foreach (var fileNameWithExtension in filesWithSpecifiedExtention)
                                    {
                                        files.Add(fileNameWithExtension);
                                    }
                                }
                            }
                        }
                        else if (file.IsHintOrInbred)
                        {
                            if (param == null && file.Name.Equals("read-inbred", StringComparison.OrdinalIgnoreCase))
                            {
                                param = tempStep.Parameters.FirstOrDefault(p =>
                                    p.Name.EqualsOrdinalIngnorCase("genotypes"));

                                if (param == null) continue;
                                param.Name = "read-inbred";
                            }
                            else if(param == null && file.Name.EqualsOrdinalIngnorCase("genotypes"))
                            {
                                param = tempStep.Parameters.FirstOrDefault(p =>
                                    p.Name.EqualsOrdinalIngnorCase("read-inbred"));

                                if (param == null) continue;
                                param.Name = "genotypes";
                            }
                        }

                        if (param != null)
                        {
                            param.PreviousValue = file.FileName;
                            param.Value = file.FileName;
                        }
                    }
                }
                // The owner is called only for a non-null configuration. The null path clears
                // values silently.
                _analysisConfigChanged?.Invoke(config);
            }

            OnPropertyChanged("HasChanged");
            _ignoreFileValueChanged = false;
        }

        /// <summary>
        /// With current set, this returns the selected configuration object itself. Otherwise it
        /// builds a fresh blank configuration for the array type and fills it from the view-models
        /// by step and parameter name. The result is never marked default, and template files
        /// without a matching parameter keep their template values.
        /// </summary>
        public IAnalysisConfiguration GetCurrentConfig(bool current = false)
        {
            if (current)
                return CurrentConfiguration;

            if (CurrentArrayType == null)
                return null;

            var config = AnalysisConfiguration.CreateBlankAnalysisConfiguration(string.Empty, CurrentArrayType.ArrayTypeName, CurrentArrayType.Path);

            if (config == null) return null;
            config.IsDefault = false;
            foreach (var step in config.Steps)
            {
                var tempStep = Steps?.FirstOrDefault(s => step.Name.EqualsOrdinalIngnorCase(s.StepName));
                if (tempStep == null)
                    continue;

                foreach (var file in step.AnalysisFiles)
                {
                    var param = tempStep.Parameters.FirstOrDefault(
                        p => p.Name.EqualsOrdinalIngnorCase(file.Name));

                    // This reverses the renaming done in ApplyConfiguration. A template
                    // read-inbred becomes genotypes (hint) when only a genotypes parameter exists,
                    // and genotypes becomes read-inbred (inbred) in the reverse case. The template
                    // entry is renamed even if the other parameter is missing too.
                    if (param == null && file.Name.EqualsOrdinalIngnorCase("read-inbred"))
                    {
                        param = tempStep.Parameters.FirstOrDefault(p =>
                            p.Name.EqualsOrdinalIngnorCase("genotypes"));

                        file.Name = "genotypes";
                        file.IsHint = true;
                        file.IsInbred = false;
                        file.IsHintOrInbred = true;
                        file.Extensions ="All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                    }
                    else if (param == null && file.Name.EqualsOrdinalIngnorCase("genotypes"))
                    {
                        param = tempStep.Parameters.FirstOrDefault(p =>
                            p.Name.EqualsOrdinalIngnorCase("read-inbred"));

                        file.Name = "read-inbred";
                        file.IsHint = false;
                        file.IsInbred = true;
                        file.IsHintOrInbred = true;
                        file.Extensions = "All (*.txt,*.tsv)|*.txt;*.tsv|Text (*.txt)|*.txt|Tab Separated (*.tsv)|*.tsv";
                    }
                    else if(param != null && file.Name.EqualsOrdinalIngnorCase("arg-file"))
                    {
                        if (!string.IsNullOrEmpty(param?.ControlType) && param.ControlType.Equals("list", StringComparison.OrdinalIgnoreCase) &&
                            !string.IsNullOrEmpty(param.Extensions))
                        {
                            var extensions = param.Extensions.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                            var files = new HashSet<string>();
                            foreach (var extension in extensions)
                            {
                                var filesWithSpecifiedExtention = Directory.GetFiles(CurrentArrayType.Path, extension);
                                foreach (var fileNameWithExtension in filesWithSpecifiedExtention)
                                {
                                    files.Add(fileNameWithExtension);
                                }
                            }
                        }
                    }

                    // Only matched parameters write back, and an empty view-model value overwrites
                    // the template's file name.
                    if (param != null)
                        file.FileName = param.Value;
                }
            }
            
            return config;
        }

        /// <summary>
        /// The two posteriors output parameters open a save dialog in the default output folder.
        /// Every other parameter opens a select dialog in the array folder. Cancelling leaves the
        /// value as it was.
        /// </summary>
        private void OnAnalysisFileBrowse(FileParameterVM file)
        {
            if (file == null || CurrentArrayType == null) return;
            if (file.Name.EqualsOrdinalIngnorCase("snp-posteriors-output-file")||
                file.Name.EqualsOrdinalIngnorCase("genotyping-node:snp-posteriors-output-file"))
            {
                string fileName;
                var success = _dialogService.ShowSaveFileDialogWithFilter(file.Description, file.Extensions, _configService.DefaultOutputPath, out fileName,false);
                if (success)
                    file.Value = fileName;
            }
            else
            {
                string fileName;
                var success = _dialogService.ShowSelectFileDialog(file.Description, file.Extensions, out fileName,
                    CurrentArrayType.Path);
                if (success)
                    file.Value = fileName;
            }
        }

        /// <summary>
        /// Runs when a parameter value changes, unless it is muted or there is no array type.
        /// Choosing an arg-file loads that analysis XML and spreads its settings over the other
        /// parameters of the same step. Any change, arg-file or not, raises HasChanged.
        /// </summary>
        private void OnAnalysisFileValueChanged(FileParameterVM file)
        {
            if (file == null || CurrentArrayType == null || _ignoreFileValueChanged) return;

            if (file.Name.EqualsOrdinalIngnorCase("arg-file"))
            {
                // The owning step is found by the parameter's StepType.
                var step = Steps.First(s => s.StepName.Equals(file.StepType, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(file.Value))
                {
                    // The library's XMLs for this step type are searched first by bare file name.
                    // The array folder is read directly only when that search fails.
                    var file1 = _libraryService.GetAnalysisXMLs(CurrentArrayType, file.Extensions, file.StepType);
                    var analysisXml = file1.FirstOrDefault(a => Path.GetFileName(a.FilePath).EqualsOrdinalIngnorCase(file.Value));
                    if (analysisXml == null)
                    {
                        // A file read straight from disk is accepted only when it parses and its
                        // ArrayType matches the current array type name. Otherwise it is treated
                        // as unreadable and an error message is shown.
                        if (!APTAnalysisXML.TryRead(Path.Combine(CurrentArrayType.Path, file.Value), out analysisXml) || 
                            !CurrentArrayType.ArrayTypeName.EqualsOrdinalIngnorCase(analysisXml.ArrayType))
                        {
                            analysisXml = null;
                        }
                    }

                    if (analysisXml == null)
                    {
                        _dialogService.ShowMessage("An error occurred while reading " + file.Value,
                            buttons: DialogButtons.OK);
                    }
                    else
                    {
                        var ps2snpFile = step.Parameters.FirstOrDefault(
                            p => p.Name.EqualsOrdinalIngnorCase("ps2snp-file"));
                        if (ps2snpFile != null)
                        {
                            // Built from the XML's chip type. For example, chip type "X" gives
                            // "X.ps2snp_map.ps" in the array folder. It is set as a bare name, and
                            // only if the file exists.
                            var filePath = Path.Combine(CurrentArrayType.Path, analysisXml.ChipType + ".ps2snp_map.ps");
                            if (File.Exists(filePath))
                                ps2snpFile.Value = Path.GetFileName(filePath);
                        }


                        // Priors and probeset IDs from the previous arg file are cleared before
                        // the new XML's parameters are applied; the XML may set them again.
                        var priorFile = step.Parameters.FirstOrDefault(
                            p => p.Name.EqualsOrdinalIngnorCase("snp-priors-input-file")) ?? step.Parameters.FirstOrDefault(p => p.Name.EqualsOrdinalIngnorCase("genotyping-node:snp-priors-input-file"));
                        if (priorFile != null)
                            priorFile.Value = null;

                        var probesetIdFile = step.Parameters.FirstOrDefault(
                            p => p.Name.EqualsOrdinalIngnorCase("probeset-ids"));
                        if (probesetIdFile != null)
                            probesetIdFile.Value = null;

                        foreach (var parameter in analysisXml.Parameters)
                        {
                            FileParameterVM param = null;
                            // Each XML parameter is a tuple of name (Item1), value (Item2) and
                            // node (Item3). A snp-priors-input-file from any node other than
                            // genotyping-node matches only "node:snp-priors-input-file". Other
                            // parameters try the bare name first and then "node:name". For
                            // example, ("snp-priors-input-file", "p", "genotyping-node") matches
                            // the bare name first.
                            if (parameter.Item1.Equals("snp-priors-input-file") && !parameter.Item3.Equals("genotyping-node"))
                            {
                                 param =
                                    step.Parameters.FirstOrDefault(
                                        p => p.Name.EqualsOrdinalIngnorCase(parameter.Item3 + ":" + parameter.Item1));
                            }
                            else
                            {
                                param =
                                    step.Parameters.FirstOrDefault(
                                        p => p.Name.EqualsOrdinalIngnorCase(parameter.Item1)) ??
                                    step.Parameters.FirstOrDefault(
                                        p => p.Name.EqualsOrdinalIngnorCase(parameter.Item3 + ":" + parameter.Item1));
                            }
                            // reference-file is never overwritten from the XML, because its choice
                            // list holds full paths resolved in GenerateSteps.
                            if (param != null && !param.Name.Equals("reference-file", StringComparison.OrdinalIgnoreCase))
                            {
                                param.Value = parameter.Item2;
                            }
                        }
                    }
                }
            }
            OnPropertyChanged("HasChanged");
        }

        /// <summary>
        /// Returns the first parameter of the named step whose name matches case-insensitively, or
        /// null when either name is not found.
        /// </summary>
        public FileParameterVM GetParameter(string stepName, string paramName)
        {
            return Steps.Where(step => step.StepName.Equals(stepName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(step => step.Parameters, (step, p) => p)
                .FirstOrDefault(p => p.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Rolls every parameter in every step, visible or not, back to its baseline value,
        /// parameter value and inbred flag. The mute flag stops a restored arg-file from reapplying
        /// its XML over the restored values.
        /// </summary>
        private void Restore()
        {
            if (CurrentArrayType == null)
                return;
            _ignoreFileValueChanged = true;

            foreach (var step in Steps)
            {
                foreach (var p in step.Parameters)
                {
                    p.Value = p.PreviousValue;
                    p.ParameterValue = p.PreviousParameterValue;
                    if (p.IsHintOrInbred)
                        p.IsInbred = p.IsPreviousInbred;
                }
            }

            _ignoreFileValueChanged = false;
        }

        /// <summary>
        /// Checks first, then saves either to a newly named profile file (Save As) or back to the
        /// selected file. The selection-ignore flag is held throughout and cleared in finally,
        /// including on early returns. Errors are shown as a message and not rethrown.
        /// </summary>
        public void Save(bool saveAs)
        {
            try
            {
                _ignoreCurrentConfigurationChanged = true;
                if (CurrentArrayType == null)
                    return;

                string message;
                if (!Verify(out message))
                {
                    _dialogService.ShowMessage(message, buttons: DialogButtons.OK);
                    return;
                }

                if (saveAs)//Save As
                {
                    // The dialog gets the names of the non-reserved configurations, the reserved
                    // names, and the current name as a suggestion when that name is not reserved.
                    var dialog = new FileNameInputDialog(Configurations.Where(c => c.Item2 != null && !IsConfigNameReserved(c.Item2)).Select(s => s.Item2.Name).ToList(),
                       Configurations.Where(c => c.Item2 != null && IsConfigNameReserved(c.Item2)).Select(c => c.Item2.Name).ToList()
                       , CurrentConfiguration != null && !IsConfigNameReserved(CurrentConfiguration) ? CurrentConfiguration.Name : null);

                    if (!_dialogService.ShowDialog("Save Analysis Configuration", dialog))
                        return;

                    // The chosen name is saved as "name.analysis_settings" in the profile
                    // configuration folder. An existing file is overwritten only after the user
                    // confirms.
                    var configFile = Path.Combine(_configService.GetProfileAnalysisConfigsDir(), dialog.FileName + ".analysis_settings");
                    if (File.Exists(configFile)
                        && !_dialogService.ShowMessage(
                            $"The analysis configuration \"{dialog.FileName}\" already exists. Do you want to override?",
                            "Save Analysis Configuration", DialogButtons.OKCancel))
                        return;

                    // The selected configuration is cloned for saving. Its source entry in
                    // Configurations is then replaced by a fresh read of its file with external
                    // parameters added. The clone is retargeted to the new file, marked
                    // non-default and saved; OnSave renames it after the file.
                    var config = GetCurrentConfig(true);

                    var allConfigs = config.Clone();
                    AnalysisConfiguration analysisConfiguration;
                    AnalysisConfiguration.TryRead(config.ConfigPath, out analysisConfiguration);
                    var origConfigs = new List<AnalysisConfiguration> { analysisConfiguration };

                    var allconfigs = AddExternalConfigurationParameters(origConfigs);
                    Configurations.First(f => f.Item1.Equals(config.Name, StringComparison.OrdinalIgnoreCase)).Item2 =(IAnalysisConfiguration) allconfigs.First();

                    allConfigs.ConfigPath = configFile;
                    allConfigs.Name = CurrentConfiguration?.Name;
                    allConfigs.IsDefault = false;
                    OnSave(allConfigs, configFile);
                    // The steps still wrote into the replaced source; they now edit the saved clone.
                    Steps = GenerateSteps(CurrentConfiguration);
                    ShowOrHideSteps();
                    // The new file becomes the profile's last-used configuration for this package,
                    // so the next Reload selects it.
                    _configService.SetCurrentProfileSetting("last.analysis.config.file", configFile, CurrentArrayType.PackageName);
                }
                else//Save
                {
                    if (string.IsNullOrWhiteSpace(CurrentConfiguration?.ConfigPath) || IsConfigNameReserved(CurrentConfiguration))
                    {
                        //The user selected reanalysis config or the name is reserved - redirect to Save As
                        Save(true);
                    }
                    else
                    {
                        // An ordinary save writes the selected configuration back to its own path
                        // and name.
                        var filePath = CurrentConfiguration.ConfigPath;

                        var config = GetCurrentConfig(true);
                        config.ConfigPath = filePath;
                        config.Name = CurrentConfiguration.Name;
                        OnSave(config, filePath);

                        SelectedTuple.Item2=config;
                        // Baselines are advanced for every step here, including hidden ones.
                        // OnSave advances only visible steps.
                        foreach (var step in Steps)
                        {
                            foreach (var p in step.Parameters)
                            {
                                p.PreviousValue = p.Value;
                                p.IsPreviousInbred = p.IsInbred;
                                p.PreviousParameterValue = p.ParameterValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _dialogService.ShowMessage("An error occurred while saving configuration:\n" + ex.Message,
                    buttons: DialogButtons.OK);
            }
            finally
            {
                _ignoreCurrentConfigurationChanged = false;
            }
        }

        /// <summary>
        /// Removes any earlier reanalysis entry, then adds the suitcase's configuration under
        /// ReanalysisConfigname, so at most one such entry exists. Its Name is overwritten, and it
        /// is placed after the sorted entries.
        /// </summary>
        public void LoadSuitcaseConfig()
        {
            if (InputSuitcase == null) return;

            UnloadSuitcaseConfig();

            var config = InputSuitcase.GetAnalysisConfiguration();
            if (config == null) return;

            config.Name = ReanalysisConfigname;
            Configurations.Add(new Pair<string, IAnalysisConfiguration>(config.Name, config));
        }

        /// <summary>
        /// If the removed entry was selected, the first remaining entry is selected instead, or
        /// null when none remain. That regenerates steps unless the selection flag is set.
        /// </summary>
        public void UnloadSuitcaseConfig()
        {
            var remove = Configurations.FirstOrDefault(p => p.Item2 != null && p.Item2.Name.EqualsOrdinalIngnorCase(ReanalysisConfigname));
            if (remove == null) return;

            var isSelected = SelectedTuple == remove;
            Configurations.Remove(remove);
            if (isSelected)
                SelectedTuple = Configurations.FirstOrDefault();
        }

        /// <summary>
        /// Default and reanalysis configurations count as reserved. Save sends them to Save As
        /// instead of overwriting their files.
        /// </summary>
        private bool IsConfigNameReserved(IAnalysisConfiguration config)
        {
            return config.IsDefault || MatchesReanalysisConfigName(config.Name);
        }

        /// <summary>
        /// Renames the configuration after its file; for example, a path ending in
        /// "MySet.analysis_settings" gives "MySet". It advances baselines on visible steps and
        /// writes the file using the array folder. It then updates the entry with the same name and
        /// path, or adds a new one, and selects it.
        /// </summary>
        private void OnSave(IAnalysisConfiguration config, string filePath)
        {
            config.Name = Path.GetFileNameWithoutExtension(filePath);

            //Since we are not reloading, updating previous values for save and restore operations.
            foreach (var step in Steps.FindAll(s => s.IsVisible))
            {
                // Each kind of baseline (value, inbred flag, parameter value) is advanced
                // separately, so later Restore calls return to what was just saved.
                foreach (var p2 in step.Parameters.FindAll(p => p.Value != p.PreviousValue))
                {
                    p2.PreviousValue = p2.Value;
                }

                foreach (var p2 in step.Parameters.FindAll(f => f.IsHintOrInbred))
                {
                    p2.IsPreviousInbred = p2.IsInbred;
                }

                foreach (var p2 in step.Parameters.FindAll(f => f.ParameterValue != f.PreviousParameterValue))
                {
                    p2.PreviousParameterValue = p2.ParameterValue;
                }
            }

            AnalysisConfiguration.SaveConfiguration(config as AnalysisConfiguration, filePath, CurrentArrayType.Path);

            var tuple =
                Configurations.FirstOrDefault(
                    i =>
                        i.Item1.Equals(config.Name, StringComparison.OrdinalIgnoreCase) &&
                        i.Item2.ConfigPath.Equals(config.ConfigPath, StringComparison.OrdinalIgnoreCase));
            if (tuple != null)
            {
                tuple.Item2 = config;
                SelectedTuple = tuple;
            }
            else
            {
                var item = new Pair<string, IAnalysisConfiguration>(config.Name, config);
                Configurations.Add(item);
                SelectedTuple = item;//Latest Selection
            }
        }

        /// <summary>
        /// A workflow change only changes which steps are shown. Steps are not regenerated, so
        /// values entered so far are kept.
        /// </summary>
        protected override void OnWorkflowModeChanged()
        {
            base.OnWorkflowModeChanged();
            ShowOrHideSteps();
        }

        /// <summary>
        /// Checks visible steps in order and reports the first problem. A required parameter with
        /// an empty value fails. Any non-blank value passes. A blank value fails if its parameter
        /// is checked and has an error, and also fails for arg-file and the two priors parameters
        /// even when they are not required.
        /// </summary>
        public bool Verify(out string message)
        {
            if (CurrentArrayType == null)
            {
                message = "Array type is not set.";
                return false;
            }

            foreach (var step in Steps)
            {
                if (!step.IsVisible) continue;
                foreach (var p in step.Parameters)
                {
                    if (p.Required && string.IsNullOrEmpty(p.Value))
                    {
                        message = "'" + step.StepDisplayName + "' needs a value for '" + p.Description + "'.";
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(p.Value)) continue;

                    if (p.IsChecked && p.HasError)
                    {
                        message = p.Message;
                        return false;
                    }

                    if (p.Name.EqualsOrdinalIngnorCase("arg-file")
                        || p.Name.EqualsOrdinalIngnorCase("snp-priors-input-file")
                        || p.Name.EqualsOrdinalIngnorCase("genotyping-node:snp-priors-input-file"))
                    {
                        message = "Please select " + p.Description + " for " + step.StepDisplayName + ".";
                        return false;
                    }
                }
            }

            message = null;

            return true;
        }

        /// <summary>
        /// If any step lacks workflow keys, only the five known legacy step types are stored, each
        /// under its attribute name. Otherwise every step is stored under its own name. The key has
        /// the form "analysis.name.expanded", with bool.ToString text as the value.
        /// </summary>
        public void SaveStepProfileSettings()
        {
            if (Steps.Any(w => w.WorkflowKeys == null))
            {
                foreach (StepVM<FileParameterVM> step in Steps)
                {
                    if (step.StepName.Equals(StepEnum.GTYPING.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        SetProfileSetting("analysis." + StepEnum.GTYPING.GetAttribute<StepTypeAttribute>().Name + ".expanded", step.IsExpanded.ToString());

                    else if (step.StepName.Equals(StepEnum.PS_SUMMARIZATION.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        SetProfileSetting("analysis." + StepEnum.PS_SUMMARIZATION.GetAttribute<StepTypeAttribute>().Name + ".expanded", step.IsExpanded.ToString());

                    else if (step.StepName.Equals(StepEnum.CN_GTYPING.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        SetProfileSetting("analysis." + StepEnum.CN_GTYPING.GetAttribute<StepTypeAttribute>().Name + ".expanded", step.IsExpanded.ToString());

                    else if (step.StepName.Equals(StepEnum.MIXEDCALLS.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        SetProfileSetting("analysis." + StepEnum.MIXEDCALLS.GetAttribute<StepTypeAttribute>().Name + ".expanded", step.IsExpanded.ToString());

                    else if (step.StepName.Equals(StepEnum.CNARRAY.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        SetProfileSetting("analysis." + StepEnum.CNARRAY.GetAttribute<StepTypeAttribute>().Name + ".expanded", step.IsExpanded.ToString());
                }
            }
            else
            {
                foreach (StepVM<FileParameterVM> step in Steps)
                {
                    SetProfileSetting("analysis." + step.StepName + ".expanded", step.IsExpanded.ToString());
                }
            }
        }

        private void SetProfileSetting(string key, string value)
        {
            _configService.SetCurrentProfileSetting(key, value);

        }

        /// <summary>
        /// A missing profile key reads as false.
        /// </summary>
        private bool GetProfileBool(string key)
        {
            return GetProfileSettingBoolean(_configService.GetCurrentProfileSetting(key));
        }

        /// <summary>
        /// Collects every configuration key of the form "analysis.name.expanded" whose value parses
        /// as true. bool.Parse accepts only true or false in any case and throws otherwise, so
        /// every matching entry must hold one of those.
        /// </summary>
        private HashSet<string> GetAnalysisExpanded()
        {
            return new HashSet<string>(_configService.GetConfiguration().Where(ex => ex.Key.StartsWith("analysis.")
                && ex.Key.EndsWith(".expanded")
                && bool.Parse(ex.Value)).Select(val => val.Key).ToList()
                );
        }

        /// <summary>
        /// If any step has workflow keys, each step's expanded state comes from the set of true
        /// keys, and absent keys mean collapsed. Otherwise only the five legacy step types are
        /// read, and other steps keep their current state.
        /// </summary>
        private void LoadProfileBasedSettingsForAnalysisExpandedParameters()
        {
            HashSet<string> hasExpandable = GetAnalysisExpanded();
            if (Steps.Any(source => source.WorkflowKeys != null))
            {
                foreach (var step in Steps)
                {
                    step.IsExpanded = hasExpandable.Contains("analysis." + step.StepName + ".expanded");
                }
            }
            else
            {
                foreach (var step in Steps)
                {
                    if (step.StepName.Equals(StepEnum.GTYPING.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        step.IsExpanded = GetProfileBool("analysis." + StepEnum.GTYPING.GetAttribute<StepTypeAttribute>().Name + ".expanded");

                    else if (step.StepName.Equals(StepEnum.PS_SUMMARIZATION.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        step.IsExpanded = GetProfileBool("analysis." + StepEnum.PS_SUMMARIZATION.GetAttribute<StepTypeAttribute>().Name + ".expanded");

                    else if (step.StepName.Equals(StepEnum.CN_GTYPING.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        step.IsExpanded = GetProfileBool("analysis." + StepEnum.CN_GTYPING.GetAttribute<StepTypeAttribute>().Name + ".expanded");

                    else if (step.StepName.Equals(StepEnum.MIXEDCALLS.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        step.IsExpanded = GetProfileBool("analysis." + StepEnum.MIXEDCALLS.GetAttribute<StepTypeAttribute>().Name + ".expanded");

                    else if (step.StepName.Equals(StepEnum.CNARRAY.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        step.IsExpanded = GetProfileBool("analysis." + StepEnum.CNARRAY.GetAttribute<StepTypeAttribute>().Name + ".expanded");
                }
            }
        }

        /// <summary>
        /// Null reads as false, and "false" in any case reads as false. Any other text, including
        /// empty or "0", reads as true.
        /// </summary>
        private bool GetProfileSettingBoolean(string getCurrentProfileSetting)
        {
            return (getCurrentProfileSetting == null)
                ? false
                : ((getCurrentProfileSetting.ToUpper() == "FALSE")
                    ? false
                    : true);
        }

        #endregion Methods
    }
}
