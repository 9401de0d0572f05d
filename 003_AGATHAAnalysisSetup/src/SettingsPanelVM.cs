/*
 * Serves as the abstract base view model for settings panels: it holds the dialog, configuration
 * and library services and shares ViewProperty objects for array type, workflow mode and input
 * suitcase. The constructor subscribes to the array type and workflow mode change events and
 * forwards them to virtual hooks that derived panels override. OnDispose removes both
 * subscriptions. The class also picks which reanalysis configuration name applies from a suitcase
 * source string.
 */
using System;
using DataAccess;
using DataAccess.Services;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    public abstract class SettingsPanelVM : DisposableVM
    {
        public const string SUITCASE_CONFIG_NAME = "Batch Configuration";
        public const string SAMPLE_RESCUE_CONFIG_NAME = "Dual Workflow Configuration";
        protected readonly IDialogService _dialogService;
        protected IConfigurationService _configService;
        protected readonly ILibraryService _libraryService;
        private ViewProperty<IArrayType> _arrayType;
        protected ViewProperty<WorkflowMode> WorkflowMode;
        private readonly ViewProperty<IAnalysisResult> _inputSuitcase;

        public IArrayType CurrentArrayType 
        { 
            get => _arrayType.Property; 
            set 
            {
                // Skips the set and the notification only when both values are non-null and equal;
                // assigning null always goes through and raises a change.
                if (value != null && _arrayType.Property != null && _arrayType.Property.Equals(value))
                    return;

                _arrayType.Property = value;
                OnPropertyChanged();
            }
        }

        public string CurrentWorkflowType 
        { 
            // After OnDispose sets WorkflowMode to null, this getter throws.
            get => WorkflowMode.Property.WorkflowName; 
        }

        protected IAnalysisResult InputSuitcase => _inputSuitcase.Property;

        protected string ArrayCategory 
        { 
            // Null when no array type is selected.
            get => CurrentArrayType?.ArrayCategory; 
        }

        protected string ReanalysisConfigname { get; set; } = SUITCASE_CONFIG_NAME;

        internal void InputSuitcaseSource(string source)
        {
            // Resetting first stops an earlier dual-workflow choice from lingering:
            // "samplerescue_01" gives the dual workflow name, any other source gives the batch
            // name.
            ReanalysisConfigname = SUITCASE_CONFIG_NAME;
            if (source.StartsWith("SampleRescue", StringComparison.InvariantCultureIgnoreCase))
            {
                ReanalysisConfigname = SAMPLE_RESCUE_CONFIG_NAME;
            }
        }

        protected SettingsPanelVM(IDialogService dialogService, IConfigurationService configService, ILibraryService libraryService, ViewProperty<IArrayType> arrayType, ViewProperty<WorkflowMode> workflowMode, ViewProperty<IAnalysisResult> inputSuitcase)
        {
            _dialogService  = dialogService;
            _configService  = configService;
            _libraryService = libraryService;
            _arrayType      = arrayType;
            // This subscription is removed in OnDispose; _inputSuitcase gets no handler and is
            // only read on demand through InputSuitcase.
            _arrayType.PropertyChanged += arrayType_PropertyChanged;
            
            WorkflowMode = workflowMode;
            WorkflowMode.PropertyChanged += workflowMode_PropertyChanged;


            _inputSuitcase = inputSuitcase;
        }

        private void arrayType_PropertyChanged()
        {
            OnArrayTypeChanged();
        }

        private void workflowMode_PropertyChanged()
        {
            OnWorkflowModeChanged();
        }

        protected virtual void OnArrayTypeChanged()
        {
            // Re-raises CurrentArrayType so bindings refresh; an override that skips base loses
            // this notification.
            OnPropertyChanged(nameof(CurrentArrayType));
        }

        /// <summary>
        /// Does nothing by default, so only derived panels that override it react to workflow
        /// changes.
        /// </summary>
        protected virtual void OnWorkflowModeChanged()
        {
        }

        protected override void OnDispose()
        {
            // The null checks make a second OnDispose call skip both unsubscribes.
            if(_arrayType != null)
            {
                _arrayType.PropertyChanged -= arrayType_PropertyChanged;
                _arrayType = null;
            }

            if(WorkflowMode != null)
            {
                WorkflowMode.PropertyChanged -= workflowMode_PropertyChanged;
                WorkflowMode = null;
            }
            
            base.OnDispose();
        }

        /// <summary>
        /// Whether the suitcase is from Batch or from Dual Workflow
        /// </summary>
        /// <param name="configName">Name of the config to which the suitcase belongs</param>
        protected bool MatchesReanalysisConfigName(string configName)
        {
            if (configName is null)
            {
                return false;
            }

            // Exact, case-sensitive match against either constant, unlike the case-insensitive
            // prefix test in InputSuitcaseSource.
            return configName.Equals(SUITCASE_CONFIG_NAME) ||
                configName.Equals(SAMPLE_RESCUE_CONFIG_NAME);
        }
    }
}
