using System.Collections.Generic;
using AGATHA_ResultViews.PcaGraph.Data;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	/// <summary>
	/// Segments whose CN state is below the expected copy number, typed "Loss".
	/// </summary>
	public class HistogramCNLossSegmentsTableReader : HistogramBaseCNSegmentsTableReader, IHistogramCNLossSegmentsTableReader
	{
		protected override IList<string> GetAdditionalRowValues( DiscoverySample sample, DiscoverySegment segment )
		{
			return new List<string>() { "Loss" };
		}

		protected override bool CheckForGainAndLoss( int state, int expectedState )
		{
			return state < expectedState;
		}
	}
}
