using System.Collections.Generic;
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
	/// <summary>
	/// A stretch [Start, Stop) of a chromosome and the distinct samples that have a segment over
	/// all of it. WGVLocation is the stretch on the whole genome x-axis.
	/// </summary>
	public class HistogramSegment
	{
		private readonly HashSet<string> _sampleNames = new HashSet<string>();

		public HistogramSegment(uint start, uint stop, string chrShortname)
		{
			this.Start = start;
			this.Stop = stop;
			this.ChrShortname = chrShortname;
		}

		public uint Start { get; }

		public uint Stop { get; }

		public string ChrShortname { get; }

		public GenomicLocation WGVLocation { get; set; }

		/// <summary>
		/// Number of distinct samples counted; a sample counted twice counts once.
		/// </summary>
		public int SampleCount => this._sampleNames.Count;

		public IEnumerable<string> SampleNames => this._sampleNames;

		public void Increment(string sampleName)
		{
			this._sampleNames.Add(sampleName);
		}

		/// <summary>
		/// Adds the samples of another segment, e.g. of the one this piece was split from.
		/// </summary>
		public void CopySampleInfo(HistogramSegment source)
		{
			this._sampleNames.UnionWith(source._sampleNames);
		}
	}
}
