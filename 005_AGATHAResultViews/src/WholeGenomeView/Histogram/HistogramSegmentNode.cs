/*
 * Holds one histogram segment and its neighbour links; only code in the same assembly, such as the
 * linked list, relinks nodes.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
	/// <summary>
	/// Node of a HistogramSegmentLinkedList.
	/// </summary>
	public class HistogramSegmentNode
	{
		public HistogramSegmentNode(HistogramSegment value)
		{
			this.Value = value;
		}

		public HistogramSegment Value { get; }

		/// <summary>
		/// Null on the list's last node, as Prev is on its first.
		/// </summary>
		public HistogramSegmentNode Next { get; internal set; }

		public HistogramSegmentNode Prev { get; internal set; }
	}
}
