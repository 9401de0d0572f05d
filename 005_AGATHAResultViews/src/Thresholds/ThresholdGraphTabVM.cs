/*
 * Adds a threshold line to a graph tab: its visibility, its ratio, and a setting that pairs the
 * current Y range with a ratio for the view to read. The tab listens to its own PropertyChanged,
 * so a change of RangeY also re-announces ThresholdLineSetting. The threshold values travel to
 * saved graph settings through CreateGraphSettings and back through ApplySettings.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using Prism;

namespace AGATHA_ResultViews.Thresholds
{
    public abstract class ThresholdGraphTabVM : GraphTabVM
    {
        private bool _thresholdLineVisible;
        private double _thresholdLineRatio;
        /// <summary>
        /// Ratio handed out through ThresholdLineSetting, kept apart from _thresholdLineRatio;
        /// ApplySettings sets both, and later edits to ThresholdLineRatio leave this value alone.
        /// </summary>
        private double _thresholdLineRatioSetting;

        protected ThresholdGraphTabVM(string tabName, ITableVM table, ColumnVM columnX, ColumnVM columnY,
            ShapePickerVM shapePicker, ColorPickerVM colorPicker, bool isDefault) :
            base(tabName, table, columnX, columnY, shapePicker, colorPicker, isDefault)
        {
            PropertyChanged += LocalPropertyChanged;
            ThresholdLineSettingsCommand = new GenericCommand(OnThresholdLineSettings, true);
        }

        public ICommand ThresholdLineSettingsCommand { get; private set; }

        private void OnThresholdLineSettings()
        {
            ThresholdLineVisible = !ThresholdLineVisible;
        }

        public bool ThresholdLineVisible
        {
            get { return _thresholdLineVisible; }
            set { SetField(ref _thresholdLineVisible, value); }
        }

        public double ThresholdLineRatio
        {
            get { return _thresholdLineRatio; }
            set { SetField(ref _thresholdLineRatio, value); }
        }

        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get
            {
                return new Tuple<GraphRange, double>(RangeY, _thresholdLineRatioSetting);
            }
            set
            {
                // Only the ratio is stored; the incoming range is dropped, and the getter always
                // pairs the ratio with the current RangeY.
                SetField(ref _thresholdLineRatioSetting, value.Item2);
            }
        }
        
        private void LocalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(RangeY)))
            {
                return;
            }
            // The getter builds a fresh tuple from RangeY, so listeners must re-read it whenever
            // RangeY changes.
            OnPropertyChanged(nameof(ThresholdLineSetting));
        }

        protected override GraphSettings CreateGraphSettings(string tabName, string columnX, string columnY,
            GraphType graphType, bool isDefault)
        {
            return new GraphSettingsWithThresholdLine(tabName, columnX, columnY, graphType, isDefault)
            {
                ThresholdLineVisible = ThresholdLineVisible,
                ThresholdLineRatio = ThresholdLineRatio
            };
        }

        public override void ApplySettings(GraphSettings settings)
        {
            // Base settings go first, so RangeY already reflects them when the tuple below is
            // built; settings of another type leave the threshold values unchanged.
            base.ApplySettings(settings);
            if (!(settings is GraphSettingsWithThresholdLine graphSettings))
            {
                return;
            }
            ThresholdLineVisible = graphSettings.ThresholdLineVisible;
            ThresholdLineRatio = graphSettings.ThresholdLineRatio;
            ThresholdLineSetting = new Tuple<GraphRange, double>(RangeY, graphSettings.ThresholdLineRatio);
        }
    }
}
