using System;
using System.Collections.Generic;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_Resources;

namespace AGATHA_ResultViews.WholeGenomeView.Cytoband
{
	public class ChrCytobandVM : BaseVM
	{
		public List<CytobandVM> Cytobands { get; }

		public int ChrKey { get; }

		public CytobandVM Acen1 { get; private set;}
		public CytobandVM Acen2 { get; private set;}

		public GenomicLocation? FirstHalf { get; private set; }
		public GenomicLocation? WGVFirstHalf { get; private set; }

		public GenomicLocation? SecondHalf { get; private set; }
		public GenomicLocation? WGVSecondHalf { get; private set; }

		public GenomicLocation Location { get; private set; }
		public GenomicLocation WGVLocation { get; private set; }

		public ChrCytobandVM(int chrKey)
		{
			this.ChrKey = chrKey;
			Cytobands = new List<CytobandVM>();
		}

		/// <summary>
		/// Call this method once all cytoband vm's have been added to the class, and will
		/// populate additional acen fields and fill in chromosome location data
		/// </summary>
		public void Initialize()
		{
			// With no bands, Location and WGVLocation keep their defaults and all halves stay
			// null.
			if(Cytobands.Count == 0)
			{
				return;
			}

			// Sort cytobands by starting position
			Cytobands.Sort((c1, c2) => c1.Location.CompareTo(c2.Location));

			// Set location and wgv location with first and last cytobands
			Location = new GenomicLocation(Cytobands[0].Location.Start, Cytobands[Cytobands.Count-1].Location.Stop);
			// Both spans take their ends from the first and last bands in genomic order, not
			// display order.
			WGVLocation = new GenomicLocation(Cytobands[0].WGVLocation.Start, Cytobands[Cytobands.Count-1].WGVLocation.Stop);

			// Look for acen cytobands, assign acen fields, and create first/second half genomic locations
			foreach (var c in Cytobands)
            {
				if(c.Stain == GieStain.acen)
                {
                    // The first acen band closes the first arm, which includes that band.
                    if (Acen1 == null)
                    {
						Acen1 = c;
						FirstHalf = new GenomicLocation(Location.Start, Acen1.Location.Stop);
						WGVFirstHalf = new GenomicLocation(WGVLocation.Start, Acen1.WGVLocation.Stop);
                    }
                    else
                    {
						// The second acen band opens the second arm; later acen bands are ignored,
						// and with only one, SecondHalf stays null.
						Acen2 = c;
						SecondHalf = new GenomicLocation(Acen2.Location.Start, Location.Stop);
						WGVSecondHalf = new GenomicLocation(Acen2.WGVLocation.Start, WGVLocation.Stop);
						break;
                    }
                }
            }
		}
	}
}
