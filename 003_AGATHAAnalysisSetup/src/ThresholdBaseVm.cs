using System;
using DataAccess;
using AGATHA_Resources;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// One threshold of a threshold configuration as edited in the threshold settings panel.
    /// CurrentValue is the edited value, OriginalValue the value it had when loaded or last saved.
    /// </summary>
    public abstract class ThresholdBaseVm : BaseVM
    {
        private readonly Threshold _threshold;
        private readonly ViewProperty<bool> _showAdvanced;
        private readonly Action<ThresholdBaseVm> _valueChanged;
        private string _currentValue;

        protected ThresholdBaseVm(Threshold threshold, ViewProperty<bool> showAdvanced, Action<ThresholdBaseVm> valueChanged, string stepName)
        {
            _threshold = threshold;
            _showAdvanced = showAdvanced;
            _valueChanged = valueChanged;
            StepName = stepName;
            _currentValue = threshold.Value;
            OriginalValue = threshold.Value;
            if (_showAdvanced != null) _showAdvanced.PropertyChanged += () => OnPropertyChanged(nameof(IsVisible));
        }

        protected Threshold Threshold => _threshold;

        public string StepName { get; private set; }

        public string Name => _threshold.Name;

        public string Display => _threshold.Display;

        public string Description => _threshold.Description;

        public bool Enabled => _threshold.Enabled;

        public bool Required => _threshold.Required;

        /// <summary>
        /// An advanced threshold is shown only while the advanced thresholds are shown.
        /// </summary>
        public bool IsVisible => _threshold.IsVisible && (!_threshold.Advanced || (_showAdvanced?.Property ?? false));

        public string CurrentValue
        {
            get => _currentValue;
            set
            {
                if (_currentValue == value) return;
                _currentValue = value;
                OnPropertyChanged(nameof(CurrentValue), nameof(HasChanged), nameof(HasError), nameof(ErrorMessage));
                _valueChanged?.Invoke(this);
            }
        }

        public string OriginalValue { get; set; }

        public bool HasChanged => !string.Equals(CurrentValue ?? string.Empty, OriginalValue ?? string.Empty);

        public bool HasError => ErrorMessage != null;

        /// <summary>
        /// Null while the value is valid.
        /// </summary>
        public string ErrorMessage => Validate();

        protected virtual string Validate()
        {
            if (Required && string.IsNullOrWhiteSpace(CurrentValue))
                return "'" + Display + "' needs a value.";
            return null;
        }

        /// <summary>
        /// A copy of the threshold definition holding the current value.
        /// </summary>
        public Threshold GetThreshold()
        {
            var threshold = _threshold.Clone();
            threshold.Value = CurrentValue;
            return threshold;
        }
    }
}
