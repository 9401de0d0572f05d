/*
 * Colors rows of a numeric column by placing each row's value on a range and blending three
 * colors. The range is either the automatic one computed in the constructor from the table's full
 * row set or a custom one. MiddleOffset marks the midpoint as a fraction measured from the top,
 * with Max at 0 and Min at 1. GetRgb and GetGradientBrush use the same layout, so the swatch
 * matches the row colors, and Mode turns one half of the scale into a flat color. Property changes
 * raise ColorPropertyChanged through OnColorPropertyChanged, and the whole state travels as a
 * FloatValueColorSettings object serialized to text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Scaling;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using DataAccess.Services;

namespace AGATHA_ResultViews.ColorManager
{
    public class FloatValueColorManagerVM : ColorManagerVM
    {
        //Read only variable
        public readonly string ColumnKey;
        /// <summary>
        /// Reads the column's float value from a row; used for the initial range and by every
        /// GetValue call.
        /// </summary>
        private readonly IValueRetriever<float> _metricRetriever;
        private readonly IDialogService _dialogService;

        public static readonly Color DEFAULT_UPPER_COLOR = Colors.RoyalBlue;
        private Color _upperColor = DEFAULT_UPPER_COLOR;
        public Color UpperColor
        {
            get => _upperColor;
            set
            {
                if (_upperColor == value) return;
                _upperColor = value;

                OnPropertyChanged();
                OnColorPropertyChanged();
            }
        }

        public static readonly Color DEFAULT_MIDDLE_COLOR = Colors.Yellow;
        private Color _middleColor = DEFAULT_MIDDLE_COLOR;
        public Color MiddleColor
        {
            set
            {
                if (_middleColor == value) return;
                _middleColor = value;

                OnPropertyChanged();
                OnColorPropertyChanged();
            }
            get => _middleColor;
        }

        public static readonly Color DEFAULT_LOWER_COLOR = Colors.Red;
        private Color _lowerColor = DEFAULT_LOWER_COLOR;
        public Color LowerColor
        {
            get => _lowerColor;
            set
            {
                if (_lowerColor == value) return;
                _lowerColor = value;

                OnPropertyChanged();
                OnColorPropertyChanged();
            }
        }

        private ThresholdMode _mode = ThresholdMode.None;
        public ThresholdMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value) return;
                _mode = value;

                OnPropertyChanged();
                OnColorPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new frozen brush on each read; OnColorPropertyChanged announces Brush so
        /// bindings fetch a fresh one.
        /// </summary>
        public Brush Brush
        {
            get => GetGradientBrush(MiddleOffset, Mode, UpperColor, MiddleColor, LowerColor);
        }

        private float _middleOffset = 0.5f;
        public float MiddleOffset
        {
            get => _middleOffset;
            set
            {
                if (_middleOffset == value) return;
                _middleOffset = value;
                // Moving the midpoint switches to a custom range so the threshold stays where it
                // is in value terms. CustomMin takes AutoMin and CustomMax takes AutoMax.
                if (_autoScale)
                {
                    _autoScale = false;
                    CustomMin = AutoMin;
                    CustomMax = AutoMax;
                    
                    OnPropertyChanged("AutoScale");
                }
                OnPropertyChanged();
                OnColorPropertyChanged();
            }
        }

        /// <summary>
        /// Effective bounds used by GetRgb and for the midpoint; AutoScale picks which pair
        /// applies.
        /// </summary>
        public float Min
        {
            get => AutoScale ? AutoMin : CustomMin;
        }

        public float Max
        {
            get => AutoScale ? AutoMax : CustomMax;
        }

        private bool _autoScale = true;
        public bool AutoScale
        {
            get => _autoScale;

            set
            {
                if (_autoScale == value) return;
                _autoScale = value;
                OnPropertyChanged();
                OnColorPropertyChanged();
            }
        }

        /// <summary>
        /// The custom bounds change only in the constructor, in SetSettings and in the MiddleOffset
        /// setter.
        /// </summary>
        public float CustomMin { private set; get; }

        public float CustomMax { private set; get; }

        /// <summary>
        /// The automatic bounds are fixed at construction; Update does not recompute them.
        /// </summary>
        public float AutoMin { private set; get; }

        public float AutoMax { private set; get; }

        protected override void OnColorPropertyChanged()
        {
            // Min, Max and Brush are derived from the stored values, so they are announced on
            // every color-related change, before the base event.
            OnPropertyChanged("Min", "Max", "Brush");
            base.OnColorPropertyChanged();
        }

        public static float OffsetToValue(float min, float max, float offset)
        {
            // Offset 0 maps to max and 1 to min. Example: min 0, max 0.5, offset 0.3 gives 0.5 -
            // 0.5 × 0.3 = 0.35.
            return (max - (max - min) * offset);
        }

        public static float ValueToOffset(float min, float max, float value)
        {
            // An empty range would divide by zero, so it maps to the top.
            if (min == max)
                return 0;

            // Inverse of OffsetToValue, clamped to 0..1. Example: min 50, max 100, value 97 gives
            // 3 / 50 = 0.06; a value above max would come out negative and returns 0.
            var rtn = (max - value) / (max - min);

            if (rtn < 0)
                return 0;
            if (rtn > 1)
                return 1;

            return rtn;
        }

        /// <summary>
        /// Configure line appearance.
        /// </summary>
        public ICommand ConfigureCommand { get; private set; }

        public FloatValueColorManagerVM(ColumnVM column, ITableVM table)
        {
            ColumnKey = column.ColumnKey;
            _metricRetriever = column.GetFloatValueRetriever();
            _dialogService = table.DialogService;

            // create commands
            ConfigureCommand = new GenericCommand(OnConfigure, true);

            float min, max;
            // Scans the full collection for the value range. The capped range becomes the
            // automatic scale, while the custom bounds start from the raw extremes.
            GraphHelper.GetMaxMin(_metricRetriever, table.FullCollection, out min, out max);
            GraphRange newRange = GraphHelper.CapRange(new GraphRange(min, max), column);
            AutoMin = (float)newRange.Min;
            AutoMax = (float)newRange.Max;
            CustomMin = min;
            CustomMax = max;
        }

        private void OnConfigure()
        {
            var line = new ColorScaleConfigurationVM(this);
            var dialog = new ColorScaleConfigurationDialog(line);
            // Edits made in the dialog reach this manager only through line.Update, and only when
            // ShowDialog returns true.
            var isApply = _dialogService.ShowDialog("Color Scale Configuration", dialog, DialogButtons.OkCancel, 280d, 350d, true, true, false);

            if (isApply)
            {
                //Apply changes
                line.Update();
            }
        }

        /// <summary>
        /// return value for specific row
        /// </summary>
        public float GetValue(RowVM data)
        {
            float value;
            // A row without a readable value yields NaN, which GetRgb paints white.
            if (_metricRetriever.TryGetValue(data, out value))
                return value;

            return float.NaN;
        }

        /// <summary>
        /// Set threshold setting
        /// </summary>
        public void SetSettings(float customMin, float customMax, float offset,
            Color lowerColor, Color middleColor, Color upperColor, bool autoScale, ThresholdMode mode)
        {
            // Writes backing fields directly instead of using the setters. The MiddleOffset setter
            // would otherwise switch to a custom scale, and each setter would raise its own event;
            // here one ColorPropertyChanged follows all assignments.
            CustomMin = customMin;
            CustomMax = customMax;
            _middleOffset = offset;
            _lowerColor = lowerColor;
            _middleColor = middleColor;
            _upperColor = upperColor;
            _autoScale = autoScale;
            _mode = mode;

            OnPropertyChanged("MiddleOffset", "LowerColor", "MiddleColor", "UpperColor", "AutoScale", "Mode");
            OnColorPropertyChanged();
        }

        /// <summary>
        /// Blends each channel linearly from lower at offset 0 to upper at offset 1, with the ends
        /// clamped. Example: lower R 255, upper R 0, offset 0.5 gives 255 + Convert.ToInt32(-127.5)
        /// = 255 - 128 = 127.
        /// </summary>
        private static void GetColorByGradientOffset(float offset, Color upper, Color lower, out byte R, out byte G, out byte B)
        {
            if (offset >= 1)
            {
                ToRgb(upper, out R, out G, out B);
            }
            else if(offset <= 0)
            {
                ToRgb(lower, out R, out G, out B);
            }
            else
            {
                R = Convert.ToByte(Convert.ToInt32(lower.R) + Convert.ToInt32((Convert.ToInt32(upper.R) - Convert.ToInt32(lower.R)) * offset));
                G = Convert.ToByte(Convert.ToInt32(lower.G) + Convert.ToInt32((Convert.ToInt32(upper.G) - Convert.ToInt32(lower.G)) * offset));
                B = Convert.ToByte(Convert.ToInt32(lower.B) + Convert.ToInt32((Convert.ToInt32(upper.B) - Convert.ToInt32(lower.B)) * offset));
            }
        }

        protected override void GetRgb(RowVM data, out byte R, out byte G, out byte B)
        {
            // The bounds are checked before the midpoint, so a value at or beyond max gets the
            // upper color and one at or below min the lower color, whatever Mode is.
            float value = GetValue(data);
            if (float.IsNaN(value))
            {
                ToRgb(Colors.White, out R, out G, out B);
                return;
            }

            //metric
            var min = Min;
            var max = Max;

            //midpoint value
            var middleValue = Max - (Max - Min )* MiddleOffset;

            //upper
            if (value >= max)
            {
                ToRgb(_upperColor, out R, out G, out B);
                return;
            }

            //lower
            if (value <= min)
            {
                ToRgb(_lowerColor, out R, out G, out B);
                return;
            }

            //middle
            if (value == middleValue)
            {
                ToRgb(_middleColor, out R, out G, out B);
                return;
            }


            // The offset is the position within one half, from min to midpoint or from midpoint to
            // max. Example with the call_rate defaults (min 50, max 100, midpoint 97): value 73.5
            // is lower, offset 23.5 / 47 = 0.5, so None gives the color halfway between lower and
            // middle, and Below gives flat lower.
            bool isLower = value < middleValue;
            float offset;
            if (isLower)
            {
                // Guards against a zero-width half, which would divide by zero.
                if (min == middleValue)
                    offset = 0;
                else
                    offset = (value - min) / (middleValue - min);
            }
            else
            {
                if (max == middleValue)
                    offset = 0;
                else
                    offset = (value - middleValue) / (max - middleValue);
            }

            // Below makes the half under the midpoint flat lower color and Above makes the half
            // over it flat upper color; None and any other value blend both halves.
            switch (Mode)
            {
                case ThresholdMode.None:
                    if (isLower)
                        GetColorByGradientOffset(offset, _middleColor, _lowerColor, out R, out G, out B);
                    else
                        GetColorByGradientOffset(offset, _upperColor, _middleColor, out R, out G, out B);
                    break;
                case ThresholdMode.Below:
                    if (isLower)
                        ToRgb(_lowerColor, out R, out G, out B);
                    else
                        GetColorByGradientOffset(offset, _upperColor, _middleColor, out R, out G, out B);
                    break;

                case ThresholdMode.Above:
                    if (isLower)
                        GetColorByGradientOffset(offset, _middleColor, _lowerColor, out R, out G, out B);
                    else
                        ToRgb(_upperColor, out R, out G, out B);
                    break;

                default:
                    if (isLower)
                        GetColorByGradientOffset(offset, _middleColor, _lowerColor, out R, out G, out B);
                    else
                        GetColorByGradientOffset(offset, _upperColor, _middleColor, out R, out G, out B);
                    break;
            }
        }

        /// <summary>
        /// The color depends only on each row's value and the fixed range, so a changed row set
        /// needs no work here.
        /// </summary>
        public override void Update(System.Collections.Generic.List<RowVM> collection)
        {
            //pass
        }

        public override string GetSettings()
        {
            var settings = new FloatValueColorSettings { AutoScale = AutoScale, LowerColor = LowerColor, UpperColor = UpperColor, MiddleColor = MiddleColor, 
                CustomMax = CustomMax, CustomMin = CustomMin, MiddleOffset = MiddleOffset, Mode = Mode };

            return FloatValueColorSettings.Serialize(settings);
        }

        public override void ApplySettings(string settingString)
        {
            // A blank or unreadable string yields null and leaves the current settings as they
            // are.
            var obj = FloatValueColorSettings.Deserialize(settingString);

            if (obj != null)
            {
                SetSettings(obj.CustomMin, obj.CustomMax, obj.MiddleOffset, obj.LowerColor, 
                    obj.MiddleColor, obj.UpperColor, obj.AutoScale, obj.Mode);
            }
        }

        /// <summary>
        /// Returns a brush of the scale gradient.
        /// </summary>
        public static Brush GetGradientBrush(float offset, ThresholdMode mode, Color upper, Color middle, Color lower)
        {
            // Vertical brush: position 0 at the top is upper and 1 at the bottom is lower,
            // matching OffsetToValue, where offset 0 is Max.
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);
            brush.GradientStops.Add(new GradientStop(upper, 0));

            switch (mode)
            {
                case ThresholdMode.None:
                    brush.GradientStops.Add(new GradientStop(middle, offset));
                    break;

                case ThresholdMode.Below:
                    brush.GradientStops.Add(new GradientStop(middle, offset));
                    // Two stops at effectively the same position make a hard edge, so everything
                    // under the midpoint is flat lower color, as in GetRgb's Below case.
                    brush.GradientStops.Add(new GradientStop(lower, offset + double.Epsilon));
                    break;

                case ThresholdMode.Above:
                    // Upper is held down to the midpoint and then switches to middle, matching
                    // GetRgb's Above case.
                    brush.GradientStops.Add(new GradientStop(upper, offset - double.Epsilon));
                    brush.GradientStops.Add(new GradientStop(middle, offset));
                    break;

                default:
                    brush.GradientStops.Add(new GradientStop(middle, offset));
                    break;
            }

            brush.GradientStops.Add(new GradientStop(lower, 1));
            // A frozen brush can no longer be modified and can be shared across threads.
            brush.Freeze();

            return brush;
        }

        public enum ThresholdMode
        {
            Below,
            Above,
            None
        }

        /// <summary>
        /// BinaryFormatter stores fields, and the three color properties have no backing fields of
        /// their own, so colors travel only in their string form.
        /// </summary>
        [Serializable]
        public class FloatValueColorSettings
        {
            public bool AutoScale { get; set; }
            public string UCString { get; set; }
            public string MCString { get; set; }
            public string LCString { get; set; }

            /// <summary>
            /// Each color property converts to and from its string field through ResourcesUtils on
            /// every access.
            /// </summary>
            public Color UpperColor
            {
                get
                {
                    return ResourcesUtils.StringToColor(UCString);
                }
                set
                {
                    UCString = ResourcesUtils.ColorToString(value);
                }
            }

            public Color MiddleColor
            {
                get
                {
                    return ResourcesUtils.StringToColor(MCString);
                }
                set
                {
                    MCString = ResourcesUtils.ColorToString(value);
                }
            }

            public Color LowerColor
            {
                get
                {
                    return ResourcesUtils.StringToColor(LCString);
                }
                set
                {
                    LCString = ResourcesUtils.ColorToString(value);
                }
            }
            public float MiddleOffset { get; set; } 
            public float CustomMin { get; set; }
            public float CustomMax { get; set; }
            public ThresholdMode Mode { get; set; }

            public static string Serialize(FloatValueColorSettings settings)
            {
                if(settings == null) return null;

                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                using (var ms = new System.IO.MemoryStream())
                {
                    formatter.Serialize(ms, settings);

                    // The binary form is turned into text with DataAccess.Utils.EncodeBytes so it
                    // can be kept as a profile setting; Deserialize reverses this with
                    // DecodeBytes.
                    return DataAccess.Utils.EncodeBytes(ms.ToArray());
                }
            }

            public static FloatValueColorSettings Deserialize(string settingString)
            {
                // Blank input or any exception while decoding or reading returns null instead of
                // throwing.
                try
                {
                    if (string.IsNullOrWhiteSpace(settingString))
                        return null;

                    // The binder limits which types the formatter will create.
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter
                    {
                        Binder = new SettingsBinder()
                    };

                    using (var ms = new System.IO.MemoryStream(DataAccess.Utils.DecodeBytes(settingString)))
                    {
                        return formatter.Deserialize(ms) as FloatValueColorSettings;
                    }
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Restricts deserialization to the settings types only.
            /// </summary>
            private sealed class SettingsBinder : System.Runtime.Serialization.SerializationBinder
            {
                /// <summary>
                /// Only the type name is compared, not the assembly name; any other type throws,
                /// which Deserialize turns into null.
                /// </summary>
                public override Type BindToType(string assemblyName, string typeName)
                {
                    if (typeName == typeof(FloatValueColorSettings).FullName)
                        return typeof(FloatValueColorSettings);
                    if (typeName == typeof(ThresholdMode).FullName)
                        return typeof(ThresholdMode);

                    throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
                }
            }
        }

        /// <summary>
        /// Preset scales for a few column keys, all with auto scale off and a hard edge at the
        /// midpoint; any other key gives null. Each midpoint is given as a value and converted with
        /// ValueToOffset, for example 0.82 on 0.5..1 gives (1 - 0.82) / 0.5 = 0.36.
        /// </summary>
        public static FloatValueColorSettings GetDefaultSettings(string columnKey)
        {
            if(columnKey == "axiom_dishqc_DQC")
            {
                return new FloatValueColorSettings { AutoScale = false, CustomMin = 1f / 2, CustomMax = 1, MiddleOffset = ValueToOffset(1f / 2, 1, 0.82f),
                    UpperColor = Colors.RoyalBlue, MiddleColor = Colors.Yellow, LowerColor = Colors.Red, Mode = ThresholdMode.Below };
            }
            else if(columnKey == "call_rate" || columnKey == "qc_call_rate")
            {
                // 97 on 50..100 gives offset 0.06, so the flat lower color covers every value
                // under 97.
                return new FloatValueColorSettings
                {
                    AutoScale = false,
                    CustomMin = 50,
                    CustomMax = 100,
                    MiddleOffset = ValueToOffset(50, 100, 97),
                    UpperColor = Colors.RoyalBlue,
                    MiddleColor = Colors.Yellow,
                    LowerColor = Colors.Red,
                    Mode = ThresholdMode.Below
                };
            }
            else if (columnKey == "saturation_AT" || columnKey == "saturation_GC")
            {
                // Colors are reversed relative to the first presets: upper is Red and lower
                // RoyalBlue, and Above keeps everything over the midpoint flat red; 0.12 on 0..0.5
                // gives offset 0.76.
                return new FloatValueColorSettings
                {
                    AutoScale = false,
                    CustomMin = 0,
                    CustomMax = 0.5f,
                    MiddleOffset = ValueToOffset(0, 0.5f, 0.12f),
                    UpperColor = Colors.Red,
                    MiddleColor = Colors.Yellow,
                    LowerColor = Colors.RoyalBlue,
                    Mode = ThresholdMode.Above
                };
            }
            else if (columnKey == "MAPD")
            {
                return new FloatValueColorSettings
                {
                    AutoScale = false,
                    CustomMin = 0,
                    CustomMax = 0.5f,
                    MiddleOffset = ValueToOffset(0, 0.5f, 0.35f),
                    UpperColor = Colors.Red,
                    MiddleColor = Colors.Yellow,
                    LowerColor = Colors.RoyalBlue,
                    Mode = ThresholdMode.Above
                };
            }
            else if (columnKey == "WavinessSD")
            {
                // 0.10 on 0..0.15 gives (0.15 - 0.10) / 0.15, about 0.33.
                return new FloatValueColorSettings
                {
                    AutoScale = false,
                    CustomMin = 0,
                    CustomMax = 0.15f,
                    MiddleOffset = ValueToOffset(0, 0.15f, 0.10f),
                    UpperColor = Colors.Red,
                    MiddleColor = Colors.Yellow,
                    LowerColor = Colors.RoyalBlue,
                    Mode = ThresholdMode.Above
                };
            }
            else
            {
                return null;
            }
        }
    }
}
