using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
	/// <summary>
	/// Doubly linked list of the histogram segments of a chromosome, kept in position order by its
	/// callers, where runs of nodes are replaced by the pieces they are split into.
	/// </summary>
	public class HistogramSegmentLinkedList
	{
		public HistogramSegmentNode First { get; private set; }

		public HistogramSegmentNode Last { get; private set; }

		/// <summary>
		/// Inserts the segment before beforeNode, or at the end when beforeNode is null.
		/// </summary>
		public HistogramSegmentNode InsertSegment(HistogramSegment segment, HistogramSegmentNode beforeNode)
		{
			var node = new HistogramSegmentNode(segment);
			var prev = beforeNode == null ? this.Last : beforeNode.Prev;
			Link(prev, node, beforeNode);
			return node;
		}

		public void Remove(HistogramSegmentNode node)
		{
			this.RemoveMultipleNodes(node, node);
		}

		/// <summary>
		/// Removes the run of nodes from first to last, both included.
		/// </summary>
		public void RemoveMultipleNodes(HistogramSegmentNode first, HistogramSegmentNode last)
		{
			var prev = first.Prev;
			var next = last.Next;
			if (prev == null)
			{
				this.First = next;
			}
			else
			{
				prev.Next = next;
			}

			if (next == null)
			{
				this.Last = prev;
			}
			else
			{
				next.Prev = prev;
			}

			first.Prev = null;
			last.Next = null;
		}

		/// <summary>
		/// Puts the segments, in their order, between two adjacent nodes; a null prevNode means the
		/// start of the list, a null nextNode its end.
		/// </summary>
		public void AddNodesBetween(HistogramSegmentNode prevNode, HistogramSegmentNode nextNode, IEnumerable<HistogramSegment> segments)
		{
			var prev = prevNode;
			foreach (var segment in segments)
			{
				var node = new HistogramSegmentNode(segment);
				Link(prev, node, nextNode);
				prev = node;
			}
		}

		public IEnumerable<HistogramSegment> ToEnumerable()
		{
			for (var node = this.First; node != null; node = node.Next)
			{
				yield return node.Value;
			}
		}

		private void Link(HistogramSegmentNode prev, HistogramSegmentNode node, HistogramSegmentNode next)
		{
			node.Prev = prev;
			node.Next = next;
			if (prev == null)
			{
				this.First = node;
			}
			else
			{
				prev.Next = node;
			}

			if (next == null)
			{
				this.Last = node;
			}
			else
			{
				next.Prev = node;
			}
		}
	}
}
