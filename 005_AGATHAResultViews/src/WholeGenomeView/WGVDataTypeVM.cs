/*
 * Holds the display settings of one data track in the whole-genome view, along with the Y range it
 * is drawn with. Values start from per-data-type defaults, are replaced in the constructor by
 * settings stored on the analysis result, and SaveSettings writes them back under the same keys.
 * The shown Y range is either a fixed custom range or an auto-scale range. Callers grow the
 * auto-scale range with UpdateAutoScaleIfNeeded and tidy it with CheckAutoScaleRange, after an
 * optional InvalidateAutoScale to start over. Subclasses supply the graph traits and CreateClone,
 * while Clone and ApplySettingsTo copy live state between instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public abstract class WGVDataTypeVM : DisposableVM
    {
        /// <summary>
        /// Tick count and expanded state are not read from the per-data-type defaults. The tick
        /// count is also never stored or loaded and is only copied by ApplySettingsTo, while the
        /// expanded state is stored.
        /// </summary>
        private int _numOfTicksY = 5;
        private bool _isExpanded = true;

        #region ==== Fields ====

        /// <summary>
        /// Prefix for every stored key, such as the prefix plus ".Height". It is kept so
        /// CreateClone can build a copy that reads the same stored settings.
        /// </summary>
        protected readonly string _settingsKey;

        private bool _isVisible;
        private double _height;
        private int _displayIndex;
        private Color _dataTypeColor1;
        private Color _dataTypeColor2;
        private bool _autoScale;
        private GraphRange _customRangeY;
        private GraphRange _autoScaleRangeY;
        private bool _isFrozen;
        private bool _usePercentage;

        /// <summary>
        /// Set by InvalidateAutoScale. The next valid UpdateAutoScaleIfNeeded call then replaces
        /// the auto-scale range instead of widening it, and clears this flag.
        /// </summary>
        private bool _autoScaleInvalidated;

        #endregion


        #region ==== Abstracts ====

        public abstract WGVDataType DataType { get; }

        public abstract bool HasColor2 { get; }

        public abstract bool DrawScaleY { get; }

        public abstract Double? BaseLine { get; }

        public abstract bool DrawGridY { get; }

        protected abstract WGVDataTypeVM CreateClone();

        #endregion


        #region ==== Constructor ====

        protected WGVDataTypeVM(IAnalysisResult analysisResult, IDialogService dialogService, string displayName,
            string dataTypeName, string settingsKey)
        {
            AnalysisResult = analysisResult;
            DialogService = dialogService;

            DisplayName = displayName;
            DataTypeName = dataTypeName;
            _settingsKey = settingsKey;

            // Defaults come from the data type name first. InitializeSettings below then replaces
            // them with values stored under the settings key, so these two steps must stay in this
            // order.
            _height = WGVDefaultSettings.GetDataTypeHeight(dataTypeName);
            _customRangeY = WGVDefaultSettings.GetDataTypeRangeY(dataTypeName);
            _autoScaleRangeY = _customRangeY;
            _isVisible = WGVDefaultSettings.GetDataTypeIsVisible(dataTypeName);
            _dataTypeColor1 = WGVDefaultSettings.GetDataTypeColor1(dataTypeName);
            _dataTypeColor2 = WGVDefaultSettings.GetDataTypeColor2(dataTypeName);
            // The default colors are captured before InitializeSettings may overwrite the fields
            // with stored colors, so the color list below is built from both the defaults and the
            // loaded colors.
            var cl1 = _dataTypeColor1;
            var cl2 = _dataTypeColor2;
            _autoScale = WGVDefaultSettings.GetDataTypeAutoScale(dataTypeName);
            _isFrozen = WGVDefaultSettings.GetDataTypeIsFrozen(dataTypeName);
            _displayIndex = WGVDefaultSettings.GetDataTypeDisplayIndex(dataTypeName);
            // The auto-scale limits come only from the defaults and are not among the stored
            // settings.
            AutoScaleMinLimit = WGVDefaultSettings.GetDataTypeRangeY_MinLimit(dataTypeName);
            AutoScaleMaxLimit = WGVDefaultSettings.GetDataTypeRangeY_MaxLimit(dataTypeName);
            AutoScaleAbsoluteMinMax = WGVDefaultSettings.GetDataTypeRangeY_AbsoluteMinMax(dataTypeName);
            _usePercentage = WGVDefaultSettings.GetDataTypeUsePercentage(dataTypeName);

            InitializeSettings();

            Colors = Utils.CreateSupportedColorList(new[] {cl1, cl2, _dataTypeColor1, _dataTypeColor2});
            ConfigCommand = new GenericCommand(OnConfig, true);
        }

        /// <summary>
        /// Hook that the UsePercentage setter calls after SetField reports a change. It is not
        /// called when the value is loaded in the constructor.
        /// </summary>
        protected virtual void OnUsePercentageChanged()
        {
        }



        #endregion


        #region ==== Properties ====

        // Immutable properties
        public string DataTypeName { get; }
        public string DisplayName { get; }

        
        /// <summary>
        /// With AutoScale on, a custom range of 0 to 10 is ignored and the last auto-scaled range
        /// is shown. The setters below raise RangeY only when the switch or the active range
        /// changes.
        /// </summary>
        public GraphRange RangeY => AutoScale ? AutoScaleRangeY : CustomRangeY;
        
        public bool IsVisible { get => _isVisible; set => SetField(ref _isVisible, value); }

        public double Height
        {
            get => _height;
            set => SetField(ref _height, value);
        }
        
        public int NumOfTicksY
        {
            get => _numOfTicksY;
            set => SetField(ref _numOfTicksY, value);
        }

        public int DisplayIndex
        {
            get => _displayIndex;
            set => SetField(ref _displayIndex, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // The event fires only when SetField returns true for the new value.
                if (SetField(ref _isExpanded, value))
                    ExpandedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Color DataTypeColor1
        {
            get => _dataTypeColor1;
            set
            {
                if (SetField(ref _dataTypeColor1, value))
                    ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Color DataTypeColor2
        {
            get => _dataTypeColor2;
            set
            {
                if (SetField(ref _dataTypeColor2, value))
                    ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool AutoScale
        {
            get => _autoScale;
            set
            {
                if (SetField(ref _autoScale, value))
                    OnPropertyChanged(nameof(RangeY));
            }
        }

        public GraphRange CustomRangeY
        {
            get => _customRangeY;
            set
            {

                // A new custom range only changes RangeY while auto-scaling is off, so only then
                // is RangeY raised.
                if (SetField(ref _customRangeY, value)
                    && !AutoScale)
                    OnPropertyChanged(nameof(RangeY));
            }
        }

        public GraphRange AutoScaleRangeY
        {
            get => _autoScaleRangeY;
            protected set
            {

                if (SetField(ref _autoScaleRangeY, value)
                    && AutoScale)
                    OnPropertyChanged(nameof(RangeY));
            }
        }
        
        public double? AutoScaleMinLimit { get; private set; }
        public double? AutoScaleMaxLimit { get; private set; }
        public bool AutoScaleAbsoluteMinMax { get; private set; }

        public bool IsFrozen
        {
            get => _isFrozen;
            set
            {
                if (SetField(ref _isFrozen, value))
                    IsFrozenChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        public bool UsePercentage
        {
            get => _usePercentage;
            set
            {
                if (SetField(ref _usePercentage, value))
                    OnUsePercentageChanged();
            }
        }

        public bool CanUsePercentage { get; protected set; }

        public IReadOnlyList<Color> Colors { get; }

        #endregion

        #region ==== Services ====

        protected IAnalysisResult AnalysisResult { get; }
        protected IDialogService DialogService { get; }

        #endregion


        #region ==== Events ====

        public event EventHandler ExpandedChanged;
        public event EventHandler ColorChanged;
        public event EventHandler IsFrozenChanged;

        #endregion


        #region ==== Commands ====

        public ICommand ConfigCommand { get; }

        #endregion


        #region ==== Methods ====

        public void InvalidateAutoScale()
        {
            _autoScaleInvalidated = true;
        }

        /// <summary>
        /// Example: with a range of 0 to 10, data from 2 to 15 gives 0 to 15 and returns true,
        /// while data from 2 to 8 keeps 0 to 10 and returns false. After InvalidateAutoScale, data
        /// from 2 to 15 replaces the range outright with 2 to 15. NaN or inverted input returns
        /// false and leaves both the range and the flag alone.
        /// </summary>
        public bool UpdateAutoScaleIfNeeded(double min, double max)
        {
            // Check NaN and Min/Max
            if (Double.IsNaN(min) || Double.IsNaN(max) || min > max)
                return false;

            // After an invalidation, the range is replaced outright by the new bounds.
            if (_autoScaleInvalidated)
            {
                AutoScaleRangeY = new GraphRange(min, max);
                _autoScaleInvalidated = false;
                return true;
            }

            _autoScaleInvalidated = false;

            if (_autoScaleRangeY.Min < min)
                min = _autoScaleRangeY.Min;

            if (_autoScaleRangeY.Max > max)
                max = _autoScaleRangeY.Max;

            // Double.Epsilon is the smallest positive double, so any difference at all counts as a
            // change.
            if (Math.Abs(AutoScaleRangeY.Min - min) > Double.Epsilon
                || Math.Abs(AutoScaleRangeY.Max - max) > Double.Epsilon)
            {
                AutoScaleRangeY = new GraphRange(min, max);
                return true;
            }

            return false;
        }

        public void CheckAutoScaleRange()
        {
            // A range with Max at double.MinValue and Min at double.MaxValue is fully inverted,
            // meaning no data widened it. In that case the default range for this data type is
            // used, with no rounding or limits applied.
            if (Math.Abs(AutoScaleRangeY.Max - Double.MinValue) < Double.Epsilon
                && Math.Abs(AutoScaleRangeY.Min - Double.MaxValue) < Double.Epsilon)
            {
                AutoScaleRangeY = WGVDefaultSettings.GetDataTypeRangeY(DataTypeName);
                return;
            }

            // The range is rounded first, and then passed with the min and max limits and the
            // absolute flag to CheckRange, whose result becomes the final range.
            AutoScaleRangeY = GraphHelper.RoundToNiceRange(AutoScaleRangeY);
            AutoScaleRangeY = GraphHelper.CheckRange(AutoScaleRangeY, AutoScaleMinLimit, AutoScaleMaxLimit, AutoScaleAbsoluteMinMax);
        }

        #endregion


        #region ==== Command Functions ====

        /// <summary>
        /// Shows a config view bound to a config view model over this instance. Edits are applied
        /// and then persisted only when ShowDialog returns true; otherwise nothing is applied or
        /// saved.
        /// </summary>
        private void OnConfig()
        {
            var vm = new WGVDataTypeConfigVM(this);
            var v = new WGVDataTypeConfigView {VM = vm};
            if (DialogService.ShowDialog(DisplayName, v, DialogButtons.OKCancel, 275, 300, true, true, false))
            {
                vm.ApplySettings();
                SaveSettings();
            }
        }

        #endregion


        #region ==== Methods ====

        /// <summary>
        /// Each key is the settings key plus the same suffix SaveSettings uses, and each read is
        /// given the value already in the field. Fields are written directly rather than through
        /// the setters, so no change notifications or events are raised during construction.
        /// </summary>
        private void InitializeSettings()
        {
            _height = AnalysisResult.GetSetting($"{_settingsKey}.Height", _height);
            _isVisible = AnalysisResult.GetSetting($"{_settingsKey}.IsVisible", _isVisible);
            _isExpanded = AnalysisResult.GetSetting($"{_settingsKey}.IsExpanded", _isExpanded);
            _dataTypeColor1 = AnalysisResult.GetSetting($"{_settingsKey}.Color1", _dataTypeColor1);
            _dataTypeColor2 = AnalysisResult.GetSetting($"{_settingsKey}.Color2", _dataTypeColor2);
            _autoScale = AnalysisResult.GetSetting($"{_settingsKey}.AutoScale", _autoScale);
            // The custom range is stored as text. It is parsed only when the key is found, with
            // the current range passed to Parse as the fallback.
            if (AnalysisResult.GetSetting($"{_settingsKey}.CustomRangeY", out string customRangeY))
                _customRangeY = GraphRange.Parse(customRangeY, _customRangeY);
            _displayIndex = AnalysisResult.GetSetting($"{_settingsKey}.DisplayIndex", _displayIndex);
            _isFrozen = AnalysisResult.GetSetting($"{_settingsKey}.IsFrozen", _isFrozen);
            _usePercentage = AnalysisResult.GetSetting($"{_settingsKey}.UsePercentage", _usePercentage);
        }

        /// <summary>
        /// CustomRangeY is written as its ToString text so that GraphRange.Parse in
        /// InitializeSettings can read it back.
        /// </summary>
        public virtual void SaveSettings()
        {
            AnalysisResult.SetSetting($"{_settingsKey}.Height", Height);
            AnalysisResult.SetSetting($"{_settingsKey}.IsVisible", IsVisible);
            AnalysisResult.SetSetting($"{_settingsKey}.IsExpanded", IsExpanded);
            AnalysisResult.SetSetting($"{_settingsKey}.Color1", DataTypeColor1);
            AnalysisResult.SetSetting($"{_settingsKey}.Color2", DataTypeColor2);
            AnalysisResult.SetSetting($"{_settingsKey}.AutoScale", AutoScale);
            AnalysisResult.SetSetting($"{_settingsKey}.CustomRangeY", CustomRangeY.ToString());
            AnalysisResult.SetSetting($"{_settingsKey}.DisplayIndex", DisplayIndex);
            AnalysisResult.SetSetting($"{_settingsKey}.IsFrozen", IsFrozen);
            AnalysisResult.SetSetting($"{_settingsKey}.UsePercentage", UsePercentage);
        }

        public virtual void ApplySettingsTo(WGVDataTypeVM destDataType)
        {
            // This must be read before IsVisible is overwritten. A target going from hidden to
            // visible is opened even when this instance is collapsed.
            bool neededToForceExpand = !destDataType.IsVisible && IsVisible;
            destDataType.Height = Height;
            destDataType.IsVisible = IsVisible;
            destDataType.DataTypeColor1 = DataTypeColor1;
            destDataType.DataTypeColor2 = DataTypeColor2;
            destDataType.AutoScale = AutoScale;
            destDataType.IsFrozen = IsFrozen;
            destDataType.CustomRangeY = CustomRangeY;
            destDataType.AutoScaleRangeY = AutoScaleRangeY;
            destDataType.NumOfTicksY = NumOfTicksY;
            destDataType.DisplayIndex = DisplayIndex;
            destDataType.AutoScaleMinLimit = AutoScaleMinLimit;
            destDataType.AutoScaleMaxLimit = AutoScaleMaxLimit;
            destDataType.AutoScaleAbsoluteMinMax = AutoScaleAbsoluteMinMax;
            destDataType.UsePercentage = UsePercentage;
            destDataType.IsExpanded = IsExpanded | neededToForceExpand;
        }

        /// <summary>
        /// The new instance's constructor reloads stored settings. ApplySettingsTo then overwrites
        /// them with this instance's live values, including unsaved ones.
        /// </summary>
        public virtual WGVDataTypeVM Clone()
        {
            var cloned = CreateClone();
            ApplySettingsTo(cloned);
            return cloned;
        }

        public virtual string Color1Name => "Graph Color";

        public virtual string Color2Name => "Graph Color";

        public virtual double MinHeight => 50;

        public virtual double MaxHeight => 500;

        #endregion
    }
}
