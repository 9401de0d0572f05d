/*
 * Provides a dialog for editing graph axis ranges, built on a nested view model created from an
 * IScaleSettingsInfo and used as the DataContext. The view model holds the auto-scale flag, the
 * axis type and one range view model each for X and Y. Turning auto-scale on loads the automatic
 * ranges into both range view models, and choosing the Allele axis type forces auto-scale on. Each
 * range keeps Min and Max as text and revalidates on every edit. Dialog validation fails while
 * either range has an error.
 */
using DataAccess.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Scaling
{
    /// <summary>
    /// Interaction logic for ScaleSettingDialog.xaml
    /// </summary>
    public partial class ScaleSettingDialog : UserControl, IValidateDialog
    {
        /// <summary>
        /// This is exposed so the dialog's owner can read the edited values after validation, for
        /// example through RangeX.GetRange().
        /// </summary>
        public readonly ScaleSettingVM ScaleSettings;

        public ScaleSettingDialog(IScaleSettingsInfo scaleSettingsInfo)
        {
            InitializeComponent();
            ScaleSettings = new ScaleSettingVM(scaleSettingsInfo);
            DataContext = ScaleSettings;
        }

        public bool Validate(out string error)
        {
            return ScaleSettings.Validate(out error);
        }

        public class ScaleSettingVM : AGATHA_Resources.BaseVM
        {
            private bool _autoScale;
            private readonly IScaleSettingsInfo _scaleSettingsInfo;
            private bool _iDataAxisTypeVisable;
            private Graph.AxisDataType _axisDataType;

            public ICommand DefaultCommand { get; private set; }

            public bool AutoScale
            {
                get { return _autoScale; }
                set
                {
                    // The equality check also ends recursion when AxisType forces AutoScale to
                    // true while it is already true.
                    if (_autoScale == value)
                        return;

                    _autoScale = value;
                    if (_autoScale)
                    {
                        // Turning auto-scale on overwrites whatever the user typed with the
                        // automatic ranges from the settings source.
                        RangeX.SetRange(_scaleSettingsInfo.AutoRangeX);
                        RangeY.SetRange(_scaleSettingsInfo.AutoRangeY);
                    }
                    else
                    {
                        // Turning auto-scale off resets the axis type to SizeContrast; that value
                        // is not Allele, so the AxisType setter does not switch auto-scale back
                        // on.
                        AxisType = Graph.AxisDataType.SizeContrast;
                    }

                    OnPropertyChanged("AutoScale");
                }
            }

            public ScaleSettingDialog.GraphRangeVM RangeX { get; private set; }

            public ScaleSettingDialog.GraphRangeVM RangeY { get; private set; }

            public bool HasRangeX
            {
                get
                {
                    // X has a range only for cluster, signal cluster, scatter and Log2 graphs;
                    // every other type, including any unlisted one, gets false.
                    var graphType = _scaleSettingsInfo.GraphType;
                    switch (graphType)
                    {
                        case Graph.GraphType.ClusterGraph:
                        case Graph.GraphType.SignalClusterGraph:
                            return true;
                        case Graph.GraphType.BoxPlot:
                        case Graph.GraphType.PlateView:
                            return false;
                        case Graph.GraphType.ScatterPlot:
                        case Graph.GraphType.Log2Graph:
                            return true;
                        case Graph.GraphType.CNPlot:
                        case Graph.GraphType.MegaRegionCNPlot:
                        case Graph.GraphType.HeatMap:
                            return false;
                        default:
                            return false;
                    }
                }
            }

            public bool HasRangeY
            {
                get
                {
                    // Y has a range for cluster, signal cluster, box, scatter, Log2, CN and
                    // mega-region CN plots; plate view, heat map and unlisted types get false.
                    var graphType = _scaleSettingsInfo.GraphType;
                    switch (graphType)
                    {
                        case Graph.GraphType.ClusterGraph:
                        case Graph.GraphType.SignalClusterGraph:
                        case Graph.GraphType.BoxPlot:
                            return true;
                        case Graph.GraphType.PlateView:
                            return false;
                        case Graph.GraphType.ScatterPlot:
                        case Graph.GraphType.Log2Graph:
                        case Graph.GraphType.CNPlot:
                        case Graph.GraphType.MegaRegionCNPlot:
                            return true;
                        case Graph.GraphType.HeatMap:
                            return false;
                        default:
                            return false;
                    }
                }
            }

            public ScaleSettingVM(IScaleSettingsInfo scaleSettingsInfo)
            {
                _scaleSettingsInfo = scaleSettingsInfo;
                // The backing field is set directly, so construction keeps the stored ranges
                // instead of replacing them with the automatic ones.
                _autoScale = scaleSettingsInfo.AutoScale;
                
                RangeX = new GraphRangeVM(scaleSettingsInfo.RangeX);
                RangeY = new GraphRangeVM(scaleSettingsInfo.RangeY);
                DefaultCommand = new GenericCommand(SetToDefault, true);

                // This runs after RangeX and RangeY exist because an Allele axis type turns
                // AutoScale on, and that calls SetRange on both of them.
                IsDataAxisTypeVisable = scaleSettingsInfo.IsDataAxisTypeVisable;
                AxisType = scaleSettingsInfo.AxisType;
            }

            public bool Validate(out string error)
            {
                // X is checked first, so when both ranges are invalid only the X message is
                // reported.
                if (RangeX.ErrorMessage != null)
                {
                    error = RangeX.ErrorMessage;
                    return false;
                }
                
                if (RangeY.ErrorMessage != null)
                {
                    error = RangeY.ErrorMessage;
                    return false;
                }

                error = null;
                return true;
            }

            /// <summary>
            /// Restoring defaults only sets AutoScale; if it is already true, the ranges are not
            /// reloaded.
            /// </summary>
            private void SetToDefault()
            {
                AutoScale = true;
            }

            public bool IsDataAxisTypeVisable
            {
                get { return _iDataAxisTypeVisable; }
                set
                {
                    if(_iDataAxisTypeVisable == value)
                        return;
                    _iDataAxisTypeVisable = value;
                    OnPropertyChanged("IsDataAxisTypeVisable");
                }
            }

            public Graph.AxisDataType AxisType
            {
                get { return _axisDataType; }
                set
                {
                    if(_axisDataType == value)
                        return;

                    _axisDataType = value;

                    OnPropertyChanged("AxisType");

                    // Writes the chosen value back to the settings source.
                    _scaleSettingsInfo.AxisType = _axisDataType;
                    // A write-back happens on every change, before the dialog is validated. Allele
                    // always forces auto-scale on.
                    if(_axisDataType == Graph.AxisDataType.Allele)
                        AutoScale = true;
                }
            }
        }

        public class GraphRangeVM : BaseVM
        {
            /// <summary>
            /// The bounds are kept as raw text so that unparsable input can be shown and flagged
            /// instead of rejected.
            /// </summary>
            private String _min;
            private String _max;
            private String _error;
            private Boolean _minError;
            private Boolean _maxError;

            public String Min
            {
                get { return _min; }
                set
                {
                    if (_min == value)
                        return;

                    _min = value;

                    OnPropertyChanged("Min");

                    // Each edit revalidates both bounds, because an error can depend on the pair.
                    ValidateAndUpdate();
                }
            }

            public String Max
            {
                get { return _max; }
                set
                {
                    if (_max == value)
                        return;

                    _max = value;

                    OnPropertyChanged("Max");

                    ValidateAndUpdate();
                }
            }

            public String ErrorMessage
            {
                get { return _error; }
                private set
                {
                    if (_error == value)
                        return;

                    _error = value;

                    OnPropertyChanged("ErrorMessage");
                }
            }

            public Boolean MinError
            {
                get { return _minError; }
                private set
                {
                    if (_minError == value)
                        return;

                    _minError = value;

                    OnPropertyChanged("MinError");
                }
            }

            public Boolean MaxError
            {
                get { return _maxError; }
                private set
                {
                    if (_maxError == value)
                        return;

                    _maxError = value;

                    OnPropertyChanged("MaxError");
                }
            }

            public void SetRange(Graph.GraphRange range)
            {
                // Min is set before Max, so validation briefly sees the new Min with the old Max.
                // Moving from 0..1 to 5..10 raises "Min cannot be greater than Max" until Max
                // becomes 10 and clears it.
                Min = DataAccess.Utils.RoundDouble(range.Min, 3).ToString();
                Max = DataAccess.Utils.RoundDouble(range.Max, 3).ToString();
            }

            public Graph.GraphRange GetRange()
            {
                // Any invalid state falls back to GraphRange.Default instead of throwing.
                if (ErrorMessage != null)
                    return Graph.GraphRange.Default;

                // With no error, both strings already passed TryParse in the same current culture,
                // so Parse succeeds here.
                double min = DataAccess.Utils.RoundDouble(Double.Parse(Min), 3);
                double max = DataAccess.Utils.RoundDouble(Double.Parse(Max), 3);
                return new Graph.GraphRange(min, max);
            }

            private void ValidateAndUpdate()
            {
                // All flags are cleared first. If both bounds fail to parse, the message ends as
                // the Max one while both flags are true.
                ErrorMessage = null;
                MinError = false;
                MaxError = false;

                Double minV;
                if (!Double.TryParse(Min, out minV))
                {
                    ErrorMessage = "Please enter a valid number for Min.";
                    MinError = true;
                }

                Double maxV;
                if (!Double.TryParse(Max, out maxV))
                {
                    ErrorMessage = "Please enter a valid number for Max.";
                    MaxError = true;
                }

                // The order check runs only when both values parsed. Equal bounds such as 2 and 2
                // are accepted.
                if (ErrorMessage == null)
                    if (minV > maxV)
                    {
                        ErrorMessage = "Min cannot be greater than Max.";
                        MinError = true;
                        MaxError = true;
                    }
            }

            public GraphRangeVM(Graph.GraphRange range)
            {
                // During construction Max is still null when Min is assigned, so a Max error
                // appears briefly and then clears once Max is set.
                SetRange(range);
            }
        }
    }
}
