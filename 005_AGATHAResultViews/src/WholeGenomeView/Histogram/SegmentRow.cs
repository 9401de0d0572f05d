namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
	/// <summary>
	/// One segment of one sample on a chromosome, as read from the segment table.
	/// </summary>
	public struct SegmentRow
	{
		public SegmentRow(uint start, uint stop, string sampleName)
		{
			this.Start = start;
			this.Stop = stop;
			this.SampleName = sampleName;
		}

		public uint Start { get; }

		public uint Stop { get; }

		public string SampleName { get; }
	}
}
