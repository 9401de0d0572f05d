/*
 * Edits the color scale of a FloatValueColorManagerVM through a local working copy. The
 * constructor copies the manager's colors, auto-scale flag, threshold mode and middle offset, and
 * turns min and max into rounded strings. Min, Max and the cutoff are kept as text so that
 * unparseable input can be shown with an error instead of being rejected. ValidateAndUpdate checks
 * the text and keeps the middle offset and the cutoff text consistent in whichever direction the
 * edit requires, then raises notifications for everything that depends on them. Nothing reaches
 * the manager until Update is called.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Library;
using DataAccess;
using AGATHA_Resources;
using AGATHA_ResultViews.ColorManager;

namespace AGATHA_ResultViews.Common
{
    internal class ColorScaleConfigurationVM : BaseVM
    {
        public ColorScaleConfigurationVM(FloatValueColorManagerVM colorManager)
        {
            _colorManager = colorManager;

            _upperColor = colorManager.UpperColor;
            _middleColor = colorManager.MiddleColor;
            _lowerColor = colorManager.LowerColor;

            _autoScale = colorManager.AutoScale;
            _min = colorManager.Min.RoundFloatToString();
            _max = colorManager.Max.RoundFloatToString();
            _midOffset = _colorManager.MiddleOffset;
            // The cutoff text is derived from the rounded min and max and the middle offset, so it
            // always starts out matching the manager's offset.
            _offsetValueString = FloatValueColorManagerVM.OffsetToValue(colorManager.Min.RoundFloat(), colorManager.Max.RoundFloat(), _midOffset).RoundFloatToString();

            _mode = _colorManager.Mode;

            // DefaultCommand restores the defaults stored for this manager's column key, or the
            // built-in defaults when none are stored.
            DefaultCommand = new GenericCommand(SetToDefault,true);
        }

        private void SetToDefault()
        {
            var defaultSettings = FloatValueColorManagerVM.GetDefaultSettings(_colorManager.ColumnKey);
            if (defaultSettings != null)
            {
                // The scale fields are written directly so that no setter starts validation while
                // the others are still stale. The color setters are used instead because they only
                // notify. The single ValidateAndUpdate(false) at the end rebuilds the cutoff text
                // from the new offset and raises every notification.
                _autoScale = defaultSettings.AutoScale;
                _min = defaultSettings.CustomMin.RoundFloatToString();
                _max = defaultSettings.CustomMax.RoundFloatToString();
                _midOffset = defaultSettings.MiddleOffset;
                UpperColor = defaultSettings.UpperColor;
                MiddleColor = defaultSettings.MiddleColor;
                LowerColor = defaultSettings.LowerColor;
                _mode = defaultSettings.Mode;
            }
            else
            {
                // With no stored defaults, the scale returns to the manager's automatic range with
                // the cutoff halfway, the default colors and no threshold mode.
                _autoScale = true;
                _min = _colorManager.AutoMin.RoundFloatToString();
                _max = _colorManager.AutoMax.RoundFloatToString();
                _midOffset = 0.5f;
                UpperColor = FloatValueColorManagerVM.DEFAULT_UPPER_COLOR;
                MiddleColor = FloatValueColorManagerVM.DEFAULT_MIDDLE_COLOR;
                LowerColor = FloatValueColorManagerVM.DEFAULT_LOWER_COLOR;
                _mode = FloatValueColorManagerVM.ThresholdMode.None;
            }
            ValidateAndUpdate(false);
        }

        public FloatValueColorManagerVM.ThresholdMode Mode
        {
            get => _mode; set
            {
                if (_mode == value)
                { return; }
                _mode = value;
                ValidateAndUpdate(false);
            }
        }

        public Tuple<string, FloatValueColorManagerVM.ThresholdMode>[] ThresholdModes => _thresholdModes;

        private readonly Tuple<string, FloatValueColorManagerVM.ThresholdMode>[] _thresholdModes = new[]
        {
            new Tuple<string, FloatValueColorManagerVM.ThresholdMode>("Above Cutoff Failing", FloatValueColorManagerVM.ThresholdMode.Above),
            new Tuple<string, FloatValueColorManagerVM.ThresholdMode>("Below Cutoff Failing", FloatValueColorManagerVM.ThresholdMode.Below),
            new Tuple<string, FloatValueColorManagerVM.ThresholdMode>("No Cutoff", FloatValueColorManagerVM.ThresholdMode.None),
        };

        public void Update()
        {
            // float.Parse throws on text that does not parse, so this must only run while Min and
            // Max are valid numbers. The settings are written to the manager in one call.
            _colorManager.SetSettings(float.Parse(Min).RoundFloat(), float.Parse(Max).RoundFloat(), MiddleOffset, LowerColor, MiddleColor, UpperColor, AutoScale, Mode);
        }

        private readonly FloatValueColorManagerVM _colorManager;

        private FloatValueColorManagerVM.ThresholdMode _mode;

        /// <summary>
        /// In auto-scale mode the min and max text comes from the manager, so it is accepted
        /// without parsing. Otherwise each field is parsed on its own. When both fail, the Max
        /// message is the one that survives because it is assigned last.
        /// </summary>
        private bool ValidateMinMax(out string errorMessage)
        {
            if (AutoScale)
            {
                errorMessage = null;
                MinError = false;
                MaxError = false;
                return true;
            }
            MinError = false;
            MaxError = false;
            errorMessage = null;

            if (!float.TryParse(Min, out var minValue))
            {
                errorMessage = "Please enter a valid number for Min.";
                MinError = true;
            }

            if (!float.TryParse(Max, out var maxValue))
            {
                errorMessage = "Please enter a valid number for Max.";
                MaxError = true;
            }

            // Min and Max are compared only when both parsed. Equal values pass, and only min
            // greater than max is rejected.
            if (errorMessage == null && minValue > maxValue)
            {
                ErrorMessage = "Min cannot be greater than Max.";
                MinError = MaxError = true;
                errorMessage = ErrorMessage;
            }

            if (errorMessage != null || MinError || MaxError)
            {
                return false;
            }
            return true;
        }

        private string _errorMessage;
        public string ErrorMessage { get => _errorMessage; private set => SetField(ref _errorMessage, value); }

        private bool _minError;
        public bool MinError { get => _minError; private set => SetField(ref _minError, value); }

        private bool _maxError;
        public bool MaxError { get => _maxError; private set => SetField(ref _maxError, value); }

        private bool _middleError;
        public bool MiddleError { get => _middleError; private set => SetField(ref _middleError, value); }


        /// <summary>
        /// Pass true when Min, Max or the cutoff text was edited: the typed cutoff value is kept
        /// and the offset is recomputed from it. Pass false when the offset, the mode or the auto
        /// range changed: the offset is kept and the cutoff text is rewritten to match it.
        /// </summary>
        public void ValidateAndUpdate(bool updateMiddleOffset)
        {
            if (!ValidateMinMax(out var min))
            {
                ErrorMessage = min;
            }
            else
            {
                ErrorMessage = null;
            }

            if (ErrorMessage == null)
            {
                if (updateMiddleOffset)
                {
                    // Both parses succeed here because validation passed, either on custom text or
                    // on strings generated from the manager's automatic range.
                    var minValue = float.Parse(Min).RoundFloat();
                    var maxValue = float.Parse(Max).RoundFloat();

                    if (float.TryParse(OffsetValueString, out var valueValue))
                    {
                        valueValue = valueValue.RoundFloat();
                        _midOffset = FloatValueColorManagerVM.ValueToOffset(minValue, maxValue, valueValue);
                    }
                    else
                    {
                        // An unparseable cutoff only blocks the offset update here. The
                        // MiddleError flag is set separately below.
                        ErrorMessage = "Please enter a valid number of Cutoff.";
                    }
                }
                else
                {
                    var minValue = float.Parse(Min).RoundFloat();
                    var maxValue = float.Parse(Max).RoundFloat();

                    _offsetValueString = FloatValueColorManagerVM.OffsetToValue(minValue, maxValue, _midOffset).RoundFloatToString();
                }
            }

            // MiddleError depends only on whether the cutoff text parses, so it is recomputed even
            // when Min or Max already has an error.
            if (!float.TryParse(OffsetValueString, out var _))
            {
                MiddleError = true;
            }
            else
            {
                MiddleError = false;
            }

            // One batch of notifications covers every property whose backing field may have been
            // written directly above.
            OnPropertyChanged(nameof(AutoScale), nameof(UseCustom), nameof(Min), nameof(Max), nameof(MiddleOffset), nameof(OffsetValueString), nameof(Mode), nameof(Brush));
        }

        private System.Windows.Media.Color _upperColor = System.Windows.Media.Colors.RoyalBlue;
        private System.Windows.Media.Color _middleColor = System.Windows.Media.Colors.White;
        private System.Windows.Media.Color _lowerColor = System.Windows.Media.Colors.Red;

        public System.Windows.Media.Color UpperColor
        {
            get => _upperColor; set
            {
                if (_upperColor == value)
                { return; }
                _upperColor = value;
                OnPropertyChanged(nameof(UpperColor), nameof(Brush));
            }
        }

        public System.Windows.Media.Color MiddleColor
        {
            get => _middleColor; set
            {
                if (_middleColor == value)
                { return; }
                _middleColor = value;
                OnPropertyChanged(nameof(MiddleColor), nameof(Brush));
            }
        }

        public System.Windows.Media.Color LowerColor
        {
            get => _lowerColor; set
            {
                if (_lowerColor == value)
                { return; }
                _lowerColor = value;
                OnPropertyChanged(nameof(LowerColor), nameof(Brush));
            }
        }

        public System.Windows.Media.Brush Brush
        {
            // While there is any error the preview is transparent, so a gradient built from
            // invalid values is never shown.
            get
            {
                var errorMessage = ErrorMessage;
                if (errorMessage != null)
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
                return FloatValueColorManagerVM.GetGradientBrush(MiddleOffset, Mode, UpperColor, MiddleColor, LowerColor);
            }
        }

        private string _min;
        /// <summary>
        /// Editing Min or Max keeps the typed cutoff value and moves the offset, because it calls
        /// ValidateAndUpdate(true).
        /// </summary>
        public string Min { get => _min; set { if (_min == value) { return; } _min = value; ValidateAndUpdate(true); } }

        private string _max;
        public string Max { get => _max; set { if (_max == value) { return; } _max = value; ValidateAndUpdate(true); } }

        private bool _autoScale;
        public bool AutoScale
        {
            get => _autoScale;
            // Switching auto-scale on replaces the min and max text with the manager's automatic
            // range and centres the offset. Switching it off keeps the current text as the
            // starting point for custom editing.
            set
            {
                if (_autoScale == value) { return; }
                _autoScale = value;
                OnPropertyChanged(nameof(AutoScale), nameof(UseCustom));
                if (_autoScale)
                {
                    _min = _colorManager.AutoMin.RoundFloatToString(); _max = _colorManager.AutoMax.RoundFloatToString();
                    _midOffset = 0.5f;
                    ValidateAndUpdate(false);
                }
            }
        }

        public Color[] SupportedColors => Utils.SupportedColors;

        private float _midOffset;
        public float MiddleOffset
        {
            get => _midOffset; set
            {
                if (_midOffset == value)
                { return; }
                // Moving the offset switches to custom scaling. Turning AutoScale off only raises
                // notifications, so the min and max text is kept, and the cutoff text is then
                // rebuilt from the new offset.
                _midOffset = value;
                AutoScale = false;
                ValidateAndUpdate(false);
            }
        }

        private string _offsetValueString;
        public string OffsetValueString
        {
            get => _offsetValueString; set
            {
                if (_offsetValueString == value)
                { return; }
                // A typed cutoff moves the offset, with Min and Max unchanged.
                _offsetValueString = value;
                ValidateAndUpdate(true);
            }
        }

        public bool UseCustom => !AutoScale;

        public ICommand DefaultCommand { get; private set; }
    }

    
}
