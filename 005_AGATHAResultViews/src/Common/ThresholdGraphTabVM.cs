/*
 * Adds a threshold line to a graph tab. Its visibility is toggled by a command, its ratio is
 * stored, and both are saved and restored through GraphSettingsWithThresholdLine.
 * ThresholdLineSetting pairs the current RangeY with the last applied ratio. It is announced again
 * whenever RangeY changes, so bound controls receive the new range together with that ratio.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using AGATHA_ResultViews.Table;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Common
{
    public abstract class ThresholdGraphTabVM : GraphTabVM
    {
        private bool _thresholdLineVisible;
        private double _thresholdLineRatio;
        /// <summary>
        /// This differs from ThresholdLineRatio: it changes only through the ThresholdLineSetting
        /// setter, so live edits of the ratio do not move it.
        /// </summary>
        private double _thresholdLineRatioSetting;

        protected ThresholdGraphTabVM(string tabName, TableVM table, ColumnVM columnX, ColumnVM columnY, ShapePickerVM shapePicker, ColorPickerVM colorPicker, bool isDefault)
            : base(tabName, table, columnX, columnY, shapePicker, colorPicker, isDefault)
        {
            // The tab listens to its own notifications so that a RangeY change can be forwarded as
            // a ThresholdLineSetting change.
            PropertyChanged += LocalPropertyChanged;
            ThresholdLineSettingsCommand = new GenericCommand(OnThresholdLineSettings, true);
        }

        public ICommand ThresholdLineSettingsCommand { get; private set; }

        private void OnThresholdLineSettings()
        {
            ThresholdLineVisible = !ThresholdLineVisible;
        }


        public bool ThresholdLineVisible { get => _thresholdLineVisible; set => SetField(ref _thresholdLineVisible, value); }

        public double ThresholdLineRatio { get => _thresholdLineRatio; set => SetField(ref _thresholdLineRatio, value); }
        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get => new Tuple<GraphRange, double>(RangeY, _thresholdLineRatioSetting);
            // Only the ratio is kept, because the getter always rebuilds the range part from
            // RangeY. The explicit name makes the notification use this property's name rather
            // than the name of the backing field.
            set => SetField(ref _thresholdLineRatioSetting, value.Item2, nameof(ThresholdLineSetting));
        }

        private void LocalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.Equals(e.PropertyName, nameof(RangeY)))
            {
                return;
            }
            OnPropertyChanged(nameof(ThresholdLineSetting));
        }

        protected override GraphSettings CreateGraphSettings(string tabName, string columnX, string columnY, GraphType graphType, bool isDefault)
        {
            return new GraphSettingsWithThresholdLine(tabName, columnX, columnY, graphType, isDefault)
            {
                ThresholdLineVisible = ThresholdLineVisible,
                ThresholdLineRatio = ThresholdLineRatio
            };
        }

        public override void ApplySettings(GraphSettings settings)
        {
            // The base settings are applied first. Threshold values are restored only when the
            // settings object is the threshold-line subtype, and otherwise the current values are
            // left alone.
            base.ApplySettings(settings);
            var thresholdSettings = settings as GraphSettingsWithThresholdLine;
            if (thresholdSettings == null)
            {
                return;
            }
            ThresholdLineVisible = thresholdSettings.ThresholdLineVisible;
            ThresholdLineRatio = thresholdSettings.ThresholdLineRatio;
            // The ratio from the settings becomes the new applied ratio, and this raises a
            // ThresholdLineSetting notification carrying the current RangeY.
            ThresholdLineSetting = new Tuple<GraphRange, double>(RangeY, thresholdSettings.ThresholdLineRatio);
        }
    }
}
