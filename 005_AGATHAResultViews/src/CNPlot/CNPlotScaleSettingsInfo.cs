using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Scaling;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Passes the plot's current scale values to the scale dialog. It reads them live from the
    /// plot, and the data-axis type option stays hidden.
    /// </summary>
    public class CNPlotScaleSettingsInfo : IScaleSettingsInfo
    {
        private readonly CNPlotVM _cnPlot;

        public CNPlotScaleSettingsInfo(CNPlotVM cnPlot)
        {
            _cnPlot = cnPlot;
        }

        public bool AutoScale
        {
            get => _cnPlot.AutoScale;
        }

        public GraphRange RangeX => _cnPlot.RangeX;

        public GraphRange RangeY => _cnPlot.RangeY;

        public bool IsDataAxisTypeVisable => false;

        /// <summary>
        /// The only settable member; it is not taken from the plot.
        /// </summary>
        public AxisDataType AxisType { get; set; }

        public GraphType GraphType
        {
            get => _cnPlot.GraphType;
        }

        public GraphRange AutoRangeX
        {
            get => _cnPlot.AutoRangeX;
        }

        public GraphRange AutoRangeY
        {
            get => _cnPlot.AutoRangeY;
        }
    }
}
