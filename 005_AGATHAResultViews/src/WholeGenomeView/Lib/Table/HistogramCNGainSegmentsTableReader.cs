using System.Collections.Generic;
using AGATHA_ResultViews.PcaGraph.Data;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	/// <summary>
	/// Segments whose CN state is above the expected copy number, typed "Gain".
	/// </summary>
	public class HistogramCNGainSegmentsTableReader : HistogramBaseCNSegmentsTableReader, IHistogramCNGainSegmentsTableReader
	{
		protected override IList<string> GetAdditionalRowValues( DiscoverySample sample, DiscoverySegment segment )
		{
			return new List<string>() { "Gain" };
		}

		protected override bool CheckForGainAndLoss( int state, int expectedState )
		{
			return state > expectedState;
		}
	}
}
