/*
 * A string value retriever that also carries settable low and high thresholds.
 */
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Concordance
{
    public interface IThresholdValueRetriever : IValueRetriever<string>
    {
        double LowThreshold { get; set; }
        double HighThreshold { get; set; }
    }
}
