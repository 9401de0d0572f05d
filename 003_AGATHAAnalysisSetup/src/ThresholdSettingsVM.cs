/*
 * Drives the threshold settings panel of analysis setup: it gathers the threshold configurations
 * for the selected array type, turns the chosen one into steps of editable threshold view models,
 * shows or hides those steps for the workflow mode, and writes edits back to threshold files.
 * Selecting a configuration through CurrentThreshold rebuilds Steps and then runs ShowOrHideSteps,
 * so any code that sets CurrentThreshold also changes what is visible. Reload fills
 * ThresholdConfigurations and picks the current entry from the input suitcase or from the
 * profile's last used file. Array-type changes, and workflow-mode changes during initialization,
 * call Reload again. Saving checks the visible steps, snapshots them through GetCurrentConfig,
 * writes the file, records it as last used and reloads.
 */
using AGATHA_Resources;
using DataAccess;
using DataAccess.Services;
using static DataAccess.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace AGATHA_AnalysisSetup
{
    public class ThresholdSettingsVM : SettingsPanelVM
    {
        /// <summary>
        /// Starts as an empty list so that Steps, Verify, Restore and HasChanged can enumerate it
        /// before any configuration has been loaded.
        /// </summary>
        private List<StepVM<ThresholdBaseVm>> _steps = new List<StepVM<ThresholdBaseVm>>(0);
        public ICommand RestoreCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SaveAsCommand { get; private set; }
        /// <summary>
        /// The setter is private and raises the change notification, so the view refreshes only
        /// when LoadThresholdConfig swaps in a complete new list.
        /// </summary>
        public List<StepVM<ThresholdBaseVm>> Steps { get => _steps; private set { _steps = value; OnPropertyChanged(nameof(Steps)); } }
        public ObservableCollection<ThresholdConfiguration> ThresholdConfigurations { get; private set; }
        public bool IsReanalyze { get; set; }
        private ObservableCollection<WorkflowMode> WorkflowModes { get; set; }
        private ThresholdConfiguration _currentThreshold;
        /// <summary>
        /// The setter always rebuilds Steps from the new value, even when the same configuration is
        /// assigned again. Assigning null clears Steps to an empty list.
        /// </summary>
        public ThresholdConfiguration CurrentThreshold { get => _currentThreshold; set { _currentThreshold = value; OnPropertyChanged(nameof(CurrentThreshold)); LoadThresholdConfig(_currentThreshold); } }
        /// <summary>
        /// Stays true from construction until OnWorkflowModeChanged sees both an array type and at
        /// least one loaded configuration.
        /// </summary>
        public bool Initializing { get; set; }
        /// <summary>
        /// Kept from the constructor argument; Reload and Save read its PackageName for the profile
        /// key and its Path for the default-config folder test.
        /// </summary>
        private readonly ViewProperty<DataAccess.IArrayType> _currentArrayType;
        /// <summary>
        /// This instance is passed to every step and threshold view model built in
        /// LoadThresholdConfig, which use it when deciding what to show.
        /// </summary>
        private readonly ViewProperty<bool> _showAdvanced = new ViewProperty<bool>();
        public bool ShowAdvanced { get { return _showAdvanced.Property; } set { _showAdvanced.Property = value; } }
        public ThresholdSettingsVM(IDialogService dialogService, IConfigurationService configService, ILibraryService libraryService, ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode, ViewProperty<IAnalysisResult> inputSuitcase,
            bool isReanalyze, ObservableCollection<WorkflowMode> workflowModes) : base(dialogService, configService, libraryService, arrayType, workflowMode, inputSuitcase)
        {
            // Set before Reload so that workflow-mode changes during setup go through the
            // initialization branch of OnWorkflowModeChanged.
            Initializing = true;
            IsReanalyze = isReanalyze;
            _currentArrayType = arrayType;

            // Each command is built with true as its second argument, so the view never disables
            // the buttons; Save itself refuses invalid data.
            RestoreCommand = new GenericCommand(Restore, true);
            SaveCommand = new GenericCommand(() => Save(false), true);
            SaveAsCommand = new GenericCommand(() => Save(true), true);
            WorkflowModes = workflowModes;

            // The collection must exist before Reload runs, because Reload starts by clearing it.
            ThresholdConfigurations = new ObservableCollection<ThresholdConfiguration>();
            Reload(true);
        }

        /// <summary>
        /// Builds one StepVM per category and one threshold view model per recognized threshold,
        /// assigns the finished list in a single step, then applies visibility.
        /// </summary>
        public void LoadThresholdConfig(ThresholdConfiguration thresholdConfig)
        {
            // Reached when the selection is cleared, for example by UnloadSuitcaseConfig or by the
            // legacy-file message in ShowOrHideSteps.
            if (thresholdConfig == null)
            {
                Steps = new List<StepVM<ThresholdBaseVm>>(0);
                return;
            }
            var steps = new List<StepVM<ThresholdBaseVm>>(thresholdConfig.Categories.Count);
            foreach (var st in thresholdConfig.Categories)
            {
                // Workflow keys are copied into a HashSet, so duplicate keys collapse. Null keys
                // mark a legacy category and steer ShowOrHideSteps into its legacy mapping.
                var step = new StepVM<ThresholdBaseVm>(st.Name, st.Display, true, st.WorkflowKeys==null?null:new HashSet<string>(st.WorkflowKeys), _showAdvanced);
                foreach (var threshold in st.Thresholds)
                {
                    // DataType is matched ignoring case to pick the view model: float, list-single
                    // or list-multi, list-all, or check-list. A threshold with any other DataType
                    // gets no view model, so it is neither shown nor written back by
                    // GetCurrentConfig.
                    if (threshold.DataType.Equals("float", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new FloatThresholdVm(threshold, _showAdvanced, OnThresholdValueChanged, st.Name));
                    else if (threshold.DataType.Equals("list-single", StringComparison.OrdinalIgnoreCase) || threshold.DataType.Equals("list-multi", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new ListThresholdVm(threshold, _showAdvanced, OnThresholdValueChanged, st.Name));
                    else if (threshold.DataType.Equals("list-all", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new ListAllThresholdVm(threshold, _showAdvanced, OnThresholdValueChanged, _dialogService, st.Name));
                    else if (threshold.DataType.Equals("check-list", StringComparison.OrdinalIgnoreCase))
                        step.Parameters.Add(new CheckListThresholdVm(_dialogService, threshold, _showAdvanced, OnThresholdValueChanged, st.Name));
                }
                steps.Add(step);
            }
            this.Steps = steps;
            ShowOrHideSteps();
        }

        private void OnThresholdValueChanged(ThresholdBaseVm threshold)
        {
        }

        /// <summary>
        /// Sets IsVisible on every step in one of three ways: a fixed mapping from the legacy
        /// workflow type when any step lacks workflow keys, key matching against the workflow name
        /// otherwise, and the union of all offered modes when no workflow mode is set. Each path
        /// ends by restoring the expanded state of each step from the profile.
        /// </summary>
        public void ShowOrHideSteps()
        {
            bool psFinalSummaryVisible = false;
            bool psAnnotationVisible = false;
            bool psBayesianVisible = false;
            bool psGeneExpressionVisible = false;
            if (WorkflowMode.Property != null)
            {
                // A single category without keys is enough to treat the whole configuration as
                // legacy.
                if (Steps.Any(ss => ss.WorkflowKeys == null))
                {
                    //the parameter steps were generated by the legacy StepConfigurationService so
                    //populate the necessary flags regarding step visibility based on the selected workflow mode
                    if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.Gene))
                    {
                        psFinalSummaryVisible = true;
                        psAnnotationVisible = true;
                        psGeneExpressionVisible = true;                        
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.SNP))
                    {
                        psAnnotationVisible = true;
                        psGeneExpressionVisible = true;
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CN))
                    {
                        psFinalSummaryVisible = true;
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CNTranscript))
                    {
                        psAnnotationVisible = true;
                        psBayesianVisible = true;
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.SNPTranscript))
                    {
                        psBayesianVisible = true;
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.CNGene))
                    {
                        psGeneExpressionVisible = true;
                    }
                    else if (WorkflowMode.Property.IsLegacyEqual(WorkflowType.UnknownAxiom))
                    {
                        // This path returns without touching IsVisible, so each step keeps the
                        // visibility it already had.
                        LoadProfileBasedSettingsForThresholdsExpandedParameters();
                        return;
                    }
                    else
                    {
                        // Reached for a workflow mode that matches none of the legacy types while
                        // the configuration is legacy.
                        var msg = $"A legacy threshold settings file is being used with an updated analysis settings configuration. Please use an updated thresholds file.\n" +
                            $"Thresholds will be reset to either blank or if a known valid file last used exists, will be reloaded.\n" +
                            $"If the file you are attempting to use is a saved threshold file, please selected the appropriate (default) threshold file, make your changes and save it, then proceed.";
                        // Setting CurrentThreshold to null below reruns LoadThresholdConfig, which
                        // replaces Steps with an empty list. The loop that follows then has
                        // nothing to visit.
                        _dialogService.ShowMessage(msg, "Updated Thresholds Required");

                        //clear the threshold value to allow the user to select a new threshold file or allow the reload to load a threshold file for a known workflow ('last.threshold.config.file' profile setting
                        this.CurrentThreshold = null;
                    }

                    // Matches step names ignoring case against the names in each StepEnum member's
                    // StepTypeAttribute. Any step that matches none of them is hidden.
                    foreach (var s in Steps)
                    {
                        if (s.StepName.Equals(StepEnum.PS_Compound_Probe.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        {
                            s.IsVisible = psFinalSummaryVisible;
                        }
                        else if (s.StepName.Equals(StepEnum.PS_Annotation.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        {
                            s.IsVisible = psAnnotationVisible;
                        }
                        else if (s.StepName.Equals(StepEnum.PS_Bayesian.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        {
                            s.IsVisible = psAnnotationVisible;
                        }
                        else if (s.StepName.Equals(StepEnum.PS_SummaryExpression.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        {
                            s.IsVisible = psBayesianVisible;
                        }
                        else if (s.StepName.Equals(StepEnum.PS_GeneLevelSegmentation.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                        {
                            s.IsVisible = psGeneExpressionVisible;
                        }
                        else
                        {
                            s.IsVisible = false;
                        }
                    }
                }
                else
                {
                    // A step is shown only when one of its keys equals the workflow name, ignoring
                    // case. For example, keys {"gene", "cn"} show the step for workflow "Gene" and
                    // hide it for "SNP".
                    foreach (var s in Steps)
                    {
                        if (s.WorkflowKeys == null)
                        {
                            s.IsVisible = false;
                        }
                        else
                        {
                            s.IsVisible = WorkflowMode != null && s.WorkflowKeys.Any(wfk => wfk.Equals(WorkflowMode?.Property.WorkflowName, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                }
            }
            else
            {
                //No workflow name specified (first time the back new analysis settings dialog is displayed
                //or reanalysis) so LOAD the entire set of threshold parameters
                psFinalSummaryVisible = WorkflowModes.Any(w => w.IsLegacyEqual(WorkflowType.Gene) || w.IsLegacyEqual(WorkflowType.CN));
                // Each flag is true when any offered mode needs it. For example, with only SNP and
                // CNGene modes on offer, annotation and gene expression are true, while final
                // summary and Bayesian are false.
                psAnnotationVisible = WorkflowModes.Any(w => w.IsLegacyEqual(WorkflowType.Gene) || w.IsLegacyEqual(WorkflowType.SNP) || w.IsLegacyEqual(WorkflowType.CNTranscript));
                psGeneExpressionVisible = WorkflowModes.Any(w => w.IsLegacyEqual(WorkflowType.Gene) || w.IsLegacyEqual(WorkflowType.SNP) || w.IsLegacyEqual(WorkflowType.CNGene));
                psBayesianVisible = WorkflowModes.Any(w => w.IsLegacyEqual(WorkflowType.SNPTranscript) || w.IsLegacyEqual(WorkflowType.CNTranscript));

                foreach (var s in Steps)
                {
                    if (s.StepName.Equals(StepEnum.PS_Compound_Probe.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    {
                        s.IsVisible = psFinalSummaryVisible;
                    }
                    else if (s.StepName.Equals(StepEnum.PS_Annotation.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    {
                        s.IsVisible = psAnnotationVisible;
                    }
                    else if (s.StepName.Equals(StepEnum.PS_Bayesian.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    {
                        s.IsVisible = psAnnotationVisible;
                    }
                    else if (s.StepName.Equals(StepEnum.PS_SummaryExpression.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    {
                        s.IsVisible = psBayesianVisible;
                    }
                    else if (s.StepName.Equals(StepEnum.PS_GeneLevelSegmentation.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    {
                        s.IsVisible = psGeneExpressionVisible;
                    }
                    else
                    {
                        s.IsVisible = false;
                    }
                }
                LoadProfileBasedSettingsForThresholdsExpandedParameters();
                return;
            }
 
            LoadProfileBasedSettingsForThresholdsExpandedParameters();
        }

        /// <summary>
        /// During initialization it reloads once an array type exists, and it stays in that phase
        /// until configurations are found. Reload can already apply visibility by setting
        /// CurrentThreshold. After that phase, each workflow change only recomputes visibility.
        /// </summary>
        protected override void OnWorkflowModeChanged()
        {
            base.OnWorkflowModeChanged();
            if (Initializing)
            {
                if (CurrentArrayType != null)
                {
                    Reload(true);
                }

                // Returning keeps Initializing true, so the next workflow change reloads again.
                if (ThresholdConfigurations.Count == 0 || CurrentArrayType == null)
                    return;

                Initializing = false;
            }
            ShowOrHideSteps();
        }

        protected override void OnArrayTypeChanged()
        {
            base.OnArrayTypeChanged();
            // Uses the default changeCurrent of true, so a suitcase configuration, if present,
            // becomes the selection again for the new array type.
            Reload();
        }

        /// <summary>
        /// Rebuilds ThresholdConfigurations in two phases: it filters the package's configs by
        /// analysis category and workflow keys, then chooses CurrentThreshold. With changeCurrent
        /// false during reanalysis, the profile's last used file wins over the suitcase.
        /// </summary>
        public void Reload(bool changeCurrent = true)
        {
            ResourcesUtils.ClearObservableCollection(ThresholdConfigurations);
            // Outside reanalysis, no array type means the list stays empty and CurrentThreshold is
            // left as it was.
            if (!IsReanalyze && _currentArrayType.Property == null)
                return;
            
            //1. Reload from folder			
            if (CurrentArrayType == null || string.IsNullOrEmpty(_libraryService.GetPathByName(CurrentArrayType?.ArrayTypeName)))
            {
                throw new Exception("Array not found in current library folder. Please resolve and try again."); 
            }

            var threshshold_configs = _configService.GetAllThresholdConfigs(CurrentArrayType.PackageName);
            foreach (var config in threshshold_configs)
            {
                // When neither the array nor the config has an analysis category, the config is
                // kept only while a workflow mode is set. A keyed mode accepts configs with at
                // least one keyed category, and an unkeyed mode accepts configs with at least one
                // unkeyed category. The two tests exclude each other, so a config is added at most
                // once here.
                if (string.IsNullOrWhiteSpace(ArrayCategory) && string.IsNullOrWhiteSpace(config.AnalysisCategory))
                {
                    if (WorkflowMode?.Property != null)
                    {
                        //add threshold configs with step category key(s) that match workflow key(s) from selected user analysis settings (work flow mode drop down)
                        if (WorkflowMode.Property.HasWorkflowKeys && (config.Categories.Any(s => s.WorkflowKeys != null)))
                        {
                            ThresholdConfigurations.Add(config);
                        }

                        //add backwards case of threshold configs configs WITHOUT category keys
                        if (!WorkflowMode.Property.HasWorkflowKeys && (config.Categories.Any(s => s.WorkflowKeys == null)))
                        {
                            ThresholdConfigurations.Add(config);
                        }
                    }
                }
                else if (!(string.IsNullOrWhiteSpace(ArrayCategory) || string.IsNullOrWhiteSpace(config.AnalysisCategory)) &&
                    ArrayCategory.Equals(config.AnalysisCategory, StringComparison.OrdinalIgnoreCase))
                {
                    // When both categories are present they must match, ignoring case. A config
                    // where only one side has a category is never added.
                    ThresholdConfigurations.Add(config);
                }
            }

            //2. Select to the default previous threshold used (maximum version) if it exists, otherwise select defaults.

            string lastUsedThreshold = string.Empty;

            //also get from suitcase (if provided and override from before for reanalysis)
            LoadSuitcaseConfig(changeCurrent);

            // In reanalysis with changeCurrent true, lastUsedThreshold stays empty, so the block
            // below is skipped and whatever LoadSuitcaseConfig selected stands.
            if (IsReanalyze)
            {
                if (!changeCurrent)
                {
                    if (_currentArrayType?.Property != null)
                    {
                        lastUsedThreshold = _configService.GetCurrentProfileSetting("last.threshold.config.file", _currentArrayType.Property.PackageName);
                    }

                    // If no loaded config has that path, this assigns null and Steps become empty.
                    CurrentThreshold = ThresholdConfigurations.FirstOrDefault(t => t.ConfigPath.Equals(lastUsedThreshold, StringComparison.OrdinalIgnoreCase));
                    return;
                }
                // SetupProfile settings do not apply for reanalysis
            }
            else
            {
                if (_currentArrayType?.Property != null)
                {
                    lastUsedThreshold = _configService.GetCurrentProfileSetting("last.threshold.config.file", _currentArrayType.Property.PackageName);
                }
            }

            // Outside reanalysis, an empty profile setting leaves CurrentThreshold untouched.
            if (!string.IsNullOrEmpty(lastUsedThreshold))
            {
                var defaultConfig = ThresholdConfigurations.FirstOrDefault(t => t.ConfigPath.Equals(lastUsedThreshold, StringComparison.OrdinalIgnoreCase));

                // Fallback: when the remembered file is not loaded, the single default config
                // whose folder equals the array type's path is used. With zero or several such
                // defaults, the selection is cleared.
                if (defaultConfig == null)
                {
                    //default threshold file not found / set then if there is only one file found default configs folder for the network and a known workflow type and its the default, then use it
                    var defaultThreshholdConfigs = ThresholdConfigurations.Where(t => Path.GetDirectoryName(t.ConfigPath).Equals(_currentArrayType.Property.Path, StringComparison.OrdinalIgnoreCase) && t.IsDefault);
                    var thresholdConfigs = defaultThreshholdConfigs as ThresholdConfiguration[] ?? defaultThreshholdConfigs.ToArray();
                    if (thresholdConfigs.Length == 1)
                    {
                        defaultConfig = thresholdConfigs.ElementAt(0);
                    }

                    if (defaultConfig == null)
                    {
                        CurrentThreshold = null;
                    }
                }

                // An out-of-date suitcase configuration ends the method here and leaves the
                // selection null instead of applying defaultConfig.
                if ((CurrentThreshold == null) && InputSuitcase != null)
                {
                    var thresholdConfig = InputSuitcase.GetThresholdConfiguration();

                    //If the suitcase thresholds are old, we will not load them and instead we will fall back to the norm
                    if (thresholdConfig != null && !ThresholdConfiguration.IsVersionValid(thresholdConfig.Version))
                    {
                        return;
                    }
                }

                CurrentThreshold = defaultConfig;
            }
        }


        /// <summary>
        /// Returns every parameter to OriginalValue, which holds the loaded value or the value from
        /// the last in-place save.
        /// </summary>
        private void Restore()
        {
            if (CurrentThreshold == null) return;
            foreach (var step in Steps)
            {
                foreach (var th in step.Parameters)
                {
                    th.CurrentValue = th.OriginalValue;
                }
            }
        }

        /// <summary>
        /// Builds a new configuration from the edited view models instead of modifying
        /// CurrentThreshold. The copy is never marked as default, which lets a saved copy be saved
        /// in place later. Hidden steps are included too.
        /// </summary>
        public ThresholdConfiguration GetCurrentConfig()
        {
            if (CurrentThreshold == null)
                return null;
            var config = new ThresholdConfiguration
            {
                AnalysisCategory = CurrentThreshold.AnalysisCategory,
                ConfigPath = CurrentThreshold.ConfigPath,
                Name = CurrentThreshold.Name,
                Version = CurrentThreshold.Version,
                IsDefault = false
            };
            foreach (var step in Steps)
            {
                var s = new ThresholdStep
                {
                    Name = step.StepName,
                    Display = step.StepDisplayName,
                    WorkflowKeys = step.WorkflowKeys !=null ? new List<string>(step.WorkflowKeys) : null
                };
                foreach (var p in step.Parameters)
                {
                    s.Thresholds.Add(p.GetThreshold());
                }
                config.Categories.Add(s);
            }

            //Validate a compatible DALRIVO version before we save/return
            if (!ThresholdConfiguration.IsVersionValid(config.Version))
            {
                return null;
            }
            return config;
        }

        /// <summary>
        /// Replaces any earlier suitcase entry with the configuration carried by InputSuitcase,
        /// naming it ReanalysisConfigname so that it can be found and removed later. With
        /// changeCurrent true, that entry becomes the selection.
        /// </summary>
        public void LoadSuitcaseConfig(bool changeCurrent)
        {
            if (InputSuitcase != null)
            {
                UnloadSuitcaseConfig();
                var thresholdConfig = InputSuitcase.GetThresholdConfiguration();

                if (thresholdConfig != null)
                {
                    //If the suitcase thresholds are old, we will not load them
                    if (!ThresholdConfiguration.IsVersionValid(thresholdConfig.Version))
                    {
                        // The returned configuration is renamed to empty and left out of the list,
                        // so an outdated suitcase never becomes selectable.
                        thresholdConfig.Name = string.Empty;
                        return;
                    }

                    thresholdConfig.Name = ReanalysisConfigname;
                    ThresholdConfigurations.Add(thresholdConfig);
                    if (changeCurrent)
                    {
                        // LastOrDefault returns the entry just added, since Add appends it to the
                        // end.
                        CurrentThreshold = ThresholdConfigurations.LastOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the suitcase entry by name, ignoring case. If it was selected, the selection moves
        /// to the default config named "human", or to null when none exists.
        /// </summary>
        public void UnloadSuitcaseConfig()
        {
            ThresholdConfiguration suitcaseConfig = ThresholdConfigurations.FirstOrDefault(p => p.Name.Equals(ReanalysisConfigname, StringComparison.OrdinalIgnoreCase));
            if (suitcaseConfig != null)
            {
                bool currentIsSuitcase = CurrentThreshold == suitcaseConfig;
                ThresholdConfigurations.Remove(suitcaseConfig);
                if (currentIsSuitcase)
                {
                    CurrentThreshold = ThresholdConfigurations.FirstOrDefault(p => p.IsDefault && p.Name.Equals("human", StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Only visible steps are checked. It reports the ErrorMessage of the first parameter with
        /// HasError and stops there.
        /// </summary>
        public bool Verify(out string message)
        {
            foreach (var step in Steps)
            {
                if (step.IsVisible)
                {
                    var errorParam = step.Parameters.FirstOrDefault(p => p.HasError);
                    if (errorParam != null)
                    {
                        message = errorParam.ErrorMessage;
                        return false;
                    }
                }
            }
            message = null;
            return true;
        }

        /// <summary>
        /// Save-as asks for a name, writes the file into the profile's threshold folder, remembers
        /// it as last used and reloads without taking the suitcase. A plain save overwrites the
        /// current file in place, unless the selection cannot be overwritten. Exceptions are caught
        /// and shown as a message.
        /// </summary>
        public void Save(bool saveAs)
        {
            try
            {
                if (!Verify(out string message))
                {
                    _dialogService.ShowMessage(message);
                    return;
                }

                if (saveAs)
                {
                    // The dialog receives the names of ordinary configs and of reserved ones
                    // separately, and it proposes the current name only when that name is not
                    // reserved.
                    var dialog = new FileNameInputDialog(
                        ThresholdConfigurations.Where(c => !IsConfigNameReserved(c)).Select(s => s.Name).ToList(),
                        ThresholdConfigurations.Where(c => IsConfigNameReserved(c)).Select(c => c.Name).ToList(),
                        CurrentThreshold != null && !IsConfigNameReserved(CurrentThreshold) ? CurrentThreshold.Name : null);

                    if (_dialogService.ShowDialog("Save Threshold Configuration", dialog, DialogButtons.OKCancel, 350, 180))
                    {
                        // The name typed by the user gets the .ax_thresholds extension. For
                        // example, "mySettings" becomes mySettings.ax_thresholds in the profile
                        // threshold folder.
                        string file = Path.Combine(_configService.GetProfileThresholdConfigsDir(), dialog.FileName + ".ax_thresholds");

                        if (File.Exists(file))
                        {
                            if (!_dialogService.ShowMessage($"The threshold configuration \"{dialog.FileName}\" already exists. Do you want to override?",
                                "Save Threshold Configuration", DialogButtons.YesNo))
                            {
                                return;
                            }
                        }
                        var dataToSave = GetCurrentConfig();
                        OnSaveAs(dataToSave, file);
                        //reload settings for the current config.
                        ThresholdConfigurations.First(x => x.Name == dataToSave.Name).Categories = dataToSave.Categories;

                        // Recording the new path lets Reload(false) reselect by path afterwards.
                        _configService.SetCurrentProfileSetting("last.threshold.config.file", file, _currentArrayType.Property.PackageName);
                        Reload(false);
                    }
                }
                else
                {
                    // A missing, default, pathless or reserved selection is redirected to save-as,
                    // so defaults and suitcase configurations are never overwritten.
                    if ((CurrentThreshold == null) || (CurrentThreshold.IsDefault || string.IsNullOrEmpty(CurrentThreshold.ConfigPath) || IsConfigNameReserved(CurrentThreshold)))
                    {
                        Save(true);
                    }
                    else
                    {
                        var dataToSave = GetCurrentConfig();
                        OnSaveAs(dataToSave, Path.Combine(CurrentThreshold.ConfigPath));

                        //reload settings for the current config.
                        ThresholdConfigurations.First(x => x.Name == dataToSave.Name).Categories = dataToSave.Categories;

                        //update OrigValue to current value after the save succeeded
                        foreach (var step in Steps)
                        {
                            foreach (var th in step.Parameters)
                            {
                                // After a successful write, the saved values become the baseline,
                                // so HasChanged turns false and Restore returns to these values.
                                th.OriginalValue = th.CurrentValue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowMessage($"An error occurred while saving configuration:\n{e.Message}");
            }
        }

        private void OnSaveAs(ThresholdConfiguration config, string filePath)
        {
            ThresholdConfiguration.Save(config, filePath);
        }

        /// <summary>
        /// Default configs and the suitcase entry are reserved: they are kept out of the name
        /// suggestion and are never saved in place.
        /// </summary>
        private bool IsConfigNameReserved(ThresholdConfiguration config)
        {
            return config.IsDefault || MatchesReanalysisConfigName(config.Name);
        }

        /// <summary>
        /// Only visible steps count, so edits in hidden steps do not mark the panel as changed.
        /// </summary>
        public bool HasChanged
        {
            get => Steps.Where(s => s.IsVisible).Any(s => s.Parameters.Any(p => p.HasChanged));
        }

        public void SaveProfileBasedSettingsForThresholdsExpandedParameters()
        {
            //save the expanded property for each
            foreach (StepVM<ThresholdBaseVm> s in Steps)
            {
                // The value is stored with bool.ToString, so it reads back as "True" or "False"
                // for LoadProfileBasedSettingsForThresholdsExpandedParameters.
                _configService.SetCurrentProfileSetting("threshold." + s.StepName + ".expanded", s.IsExpanded.ToString());
            }
        }

        public void LoadProfileBasedSettingsForThresholdsExpandedParameters()
        {
            foreach (var s in Steps)
            {
                s.IsExpanded = GetProfileSettingBoolean(_configService.GetCurrentProfileSetting("threshold." + s.StepName + ".expanded"));
            }
        }

        /// <summary>
        /// A missing setting gives false. Any other value gives true unless it equals FALSE
        /// ignoring case; for example, "False" gives false, while "True" and "0" both give true.
        /// </summary>
        private bool GetProfileSettingBoolean(string getCurrentProfileSetting)
        {
            bool result = false;

            if (getCurrentProfileSetting != null)
            {
                if (getCurrentProfileSetting.ToUpper() != "FALSE")
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
