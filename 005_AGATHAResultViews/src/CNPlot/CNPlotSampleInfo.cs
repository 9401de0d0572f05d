#nullable enable

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Name and copy-number state of one sample; either one may be null.
    /// </summary>
    public struct CNPlotSampleInfo
    {
        public string? SampleName { get; set; }

        public string? CNState { get; set; }
    }
}
