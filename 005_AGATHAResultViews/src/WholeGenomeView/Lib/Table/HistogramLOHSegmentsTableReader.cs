/*
 * Configures the LOH segment table reader. It uses the same fixed CN data file lookup, keeps only
 * segments whose State is 1, and fills an added "Segment Type" column with "LOH" on every row.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	public class HistogramLOHSegmentsTableReader : CNDiscoveryLohSegmentsTableReader, IHistogramLOHSegmentsTableReader
	{
		protected override string GetCNDataFile()
		{
			string cnDataFilePath = Path.Combine( AnalysisResult.FilePath, "CNData" );
			IList<string> files = Directory.EnumerateFiles( cnDataFilePath ).ToList();
			// Returns null when no file matches.
			return ( from x in files where x.EndsWith( "CNData\\AxiomHMM.cnv.a5" ) select x ).FirstOrDefault();
		}

		protected override IList<string> GetAdditionalColumnNames()
		{
			return new List<string>() { "Segment Type" };
		}

		protected override IList<string> GetAdditionalRowValues( DiscoveryLohSample sample, DiscoveryLohSegment segment )
		{
			return new List<string>() { "LOH" };
		}

		protected override bool CheckValidity( DiscoveryLohSegment segment )
		{
			return segment.State == 1;
		}
	}
}
