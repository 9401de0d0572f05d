using System;
using System.Collections.Generic;
using System.Windows.Input;
using AGATHA_Resources;
using DataAccess.Configuration;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// One analysis file (or value) of a step in the analysis settings panel. The properties of the
    /// analysis file are read and written through, so the configuration the file belongs to holds
    /// the edited values; the Previous* members are the baselines for Restore and HasChanged.
    /// </summary>
    public class FileParameterVM : BaseVM
    {
        private readonly IAnalysisFile _file;
        private readonly Action<FileParameterVM> _valueChanged;
        private string _parameterValue;

        public FileParameterVM(IAnalysisFile file, string stepType, Action<FileParameterVM> browse, Action<FileParameterVM> valueChanged)
        {
            _file = file;
            _valueChanged = valueChanged;
            StepType = stepType;
            _parameterValue = file.ParameterValue.ToString();
            PreviousValue = file.FileName;
            IsPreviousInbred = file.IsInbred;
            PreviousParameterValue = _parameterValue;
            BrowseCommand = new GenericCommand(() => browse?.Invoke(this), true);
        }

        public ICommand BrowseCommand { get; private set; }

        /// <summary>
        /// Name of the step the file belongs to.
        /// </summary>
        public string StepType { get; private set; }

        public string Name
        {
            get => _file.Name;
            set { _file.Name = value; OnPropertyChanged(nameof(Name)); }
        }

        public string Description => _file.Display;

        /// <summary>
        /// The file name: a bare name is relative to the array type's library folder.
        /// </summary>
        public string Value
        {
            get => _file.FileName;
            set
            {
                if (_file.FileName == value) return;
                _file.FileName = value;
                OnPropertyChanged(nameof(Value), nameof(HasChanged));
                _valueChanged?.Invoke(this);
            }
        }

        public string PreviousValue { get; set; }

        /// <summary>
        /// The choices offered for the value.
        /// </summary>
        public List<string> FileNames { get; set; }

        public string Extensions
        {
            get => _file.Extensions;
            set => _file.Extensions = value;
        }

        public string ControlType => _file.ControlType;

        /// <summary>
        /// Whether the row offers Browse: the file dialogs take Extensions as their filter, which
        /// must be "label|pattern" pairs (or none), while a "list" parameter keeps plain patterns
        /// there ("*.xml,*.json") to fill its combo from the library folder.
        /// </summary>
        public bool ShowBrowse => !"list".Equals(ControlType, StringComparison.OrdinalIgnoreCase)
                                  && (string.IsNullOrEmpty(Extensions) || Extensions.Contains("|"));

        public bool Required
        {
            get => _file.Required;
            set => _file.Required = value;
        }

        public bool Enabled
        {
            get => _file.Enabled;
            set { _file.Enabled = value; OnPropertyChanged(nameof(Enabled)); }
        }

        public bool IsVisible
        {
            get => _file.Visible;
            set { _file.Visible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public bool IsHint
        {
            get => _file.IsHint;
            set { _file.IsHint = value; OnPropertyChanged(nameof(IsHint)); }
        }

        public bool IsInbred
        {
            get => _file.IsInbred;
            set { _file.IsInbred = value; OnPropertyChanged(nameof(IsInbred), nameof(HasChanged)); }
        }

        public bool IsPreviousInbred { get; set; }

        public bool IsHintOrInbred
        {
            get => _file.IsHintOrInbred;
            set => _file.IsHintOrInbred = value;
        }

        /// <summary>
        /// Whether the view shows the check box (IsChecked) of this file, with CheckboxText.
        /// </summary>
        public bool ShowCheckbox => _file.ShowCheckbox || _file.ShowSimpleCheckbox;

        public string CheckboxText => _file.CheckboxText;

        /// <summary>
        /// Whether the check box turns on the numeric ParameterValue (a simple check box gives the
        /// run only "true" or "false").
        /// </summary>
        public bool ShowValue => _file.ShowCheckbox && !_file.ShowSimpleCheckbox;

        public bool IsChecked
        {
            get => _file.IsChecked;
            set { _file.IsChecked = value; OnPropertyChanged(nameof(IsChecked), nameof(HasError)); }
        }

        /// <summary>
        /// The numeric value as text; text that reads as a number is stored in the analysis file.
        /// </summary>
        public string ParameterValue
        {
            get => _parameterValue;
            set
            {
                if (_parameterValue == value) return;
                _parameterValue = value;
                double number;
                if (double.TryParse(value, out number)) _file.ParameterValue = number;
                OnPropertyChanged(nameof(ParameterValue), nameof(HasChanged), nameof(HasError), nameof(Message));
            }
        }

        public string PreviousParameterValue { get; set; }

        public bool HasChanged => Value != PreviousValue
                                  || (IsHintOrInbred && IsInbred != IsPreviousInbred)
                                  || ParameterValue != PreviousParameterValue;

        public bool HasError => Message != null;

        /// <summary>
        /// Null while the numeric value is a number within the file's min/max range.
        /// </summary>
        public string Message
        {
            get
            {
                double number;
                if (!double.TryParse(ParameterValue, out number))
                    return "'" + Description + "' must be a number.";
                if (_file.MinValue < _file.MaxValue && (number < _file.MinValue || number > _file.MaxValue))
                    return "'" + Description + "' must be between " + _file.MinValue + " and " + _file.MaxValue + ".";
                return null;
            }
        }
    }
}
