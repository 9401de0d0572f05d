/*
 * Lets the user pick a threshold configuration from a list and reports whether a choice was made.
 * The constructor builds the list once. If the settings part exists, the analysis result's own
 * configuration comes first, labelled with its batch name and " (Current)". After it come all
 * configurations the service returns for the array type package, each paired with its name. The
 * first entry is preselected, and the control becomes its own data context for binding.
 */
using DataAccess;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace AGATHA_ResultViews.Table
{
    public partial class SelectThresholdConfigDialog : UserControl, IValidateDialog, INotifyPropertyChanged
    {
        private Tuple<string, ThresholdConfiguration> _currentConfig;
        private readonly IAnalysisResult _analysisResult;
        private readonly IConfigurationService _configService;

        public List<Tuple<string, ThresholdConfiguration>> ThresholdConfigs { get; private set; }

        public Tuple<string, ThresholdConfiguration> CurrentConfig
        {
            get => _currentConfig;
            set
            {
                _currentConfig = value;
                // Raising the change notification lets bound views follow selections made in code.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentConfig)));
            }
        }

        /// <summary>
        /// CurrentConfig is null when the list is empty, so callers should run Validate first.
        /// </summary>
        public ThresholdConfiguration GetSelectedThresholdConfig()
        {
            return CurrentConfig.Item2;
        }

        public SelectThresholdConfigDialog(IAnalysisResult analysisResult, IConfigurationService configService)
        {
            InitializeComponent();
            _analysisResult = analysisResult;
            _configService = configService;

            var configs = new List<Tuple<string, ThresholdConfiguration>>();
            if (analysisResult.PartExists("AxiomAnalysisSuiteData\\AnalysisConfiguration.threshold_settings"))
            {
                configs.Add(new Tuple<string, ThresholdConfiguration>(analysisResult.BatchName + " (Current)", analysisResult.GetThresholdConfiguration()));
            }

            foreach (ThresholdConfiguration config in configService.GetAllThresholdConfigs(analysisResult.ArrayTypePackageName))
            {
                configs.Add(new Tuple<string, ThresholdConfiguration>(config.Name, config));
            }

            ThresholdConfigs = configs;
            // Set through the field, without notification, because the data context is only
            // assigned afterwards; it is null when no configuration was found.
            _currentConfig = ThresholdConfigs.FirstOrDefault();
            DataContext = this;
        }

        public bool Validate(out string error)
        {
            // A null selection yields an error message and false; any selection clears the error
            // and returns true.
            error = CurrentConfig == null ? "Please select threshold configuration." : null;
            return error == null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
