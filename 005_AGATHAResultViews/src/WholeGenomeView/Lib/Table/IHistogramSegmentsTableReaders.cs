using DataAccess.Interfaces;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	/// <summary>
	/// Reader of the CN gain segments of the selected samples, for the gain histogram.
	/// </summary>
	public interface IHistogramCNGainSegmentsTableReader : ICNDiscoverySegmentsTableReader
	{
	}

	/// <summary>
	/// Reader of the CN loss segments of the selected samples, for the loss histogram.
	/// </summary>
	public interface IHistogramCNLossSegmentsTableReader : ICNDiscoverySegmentsTableReader
	{
	}

	/// <summary>
	/// Reader of the LOH segments of the selected samples, for the LOH histogram.
	/// </summary>
	public interface IHistogramLOHSegmentsTableReader : ICNDiscoveryLohSegmentsTableReader
	{
	}
}
