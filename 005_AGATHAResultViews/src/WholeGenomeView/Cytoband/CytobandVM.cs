/*
 * Holds one cytoband's id, stain and two locations, fixed at construction; the chromosome model
 * sorts bands by Location and scans Stain for acen bands.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView.Cytoband
{
	public class CytobandVM : BaseVM
	{
		public GieStain Stain { get; private set; }
		public GenomicLocation Location { get; private set; }
		/// <summary>
		/// Kept apart from Location so the chromosome can build its whole-genome view spans
		/// separately.
		/// </summary>
		public GenomicLocation WGVLocation { get; private set; }
		public string Id { get; private set; }

		public CytobandVM(string id, GieStain stain, GenomicLocation location, GenomicLocation wgvLocation)
		{
			Id = id;
			Stain = stain;
			Location = location;
			WGVLocation = wgvLocation;
		}
	}
}
