/*
 * Builds the chromosome layout of the whole-genome view from the tab's chromosome model and
 * translates positions between chromosome and whole-genome coordinates. Reload places the
 * chromosomes end to end on one axis, each widened by 5,000,000 units of padding on both sides,
 * and rebuilds three case-insensitive lookups by key, name and shortname. The TranslatePosition
 * overloads resolve a chromosome through those lookups and shift a position by the chromosome's
 * padded start and WGV start. TranslateWGVPositionToChrPosition does the inverse by scanning the
 * array. Reload must have run with a non-null model before the lookups or translations are used.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    using System.Linq;
    using System.Windows.Media;
    using AGATHA_Resources;
    using AGATHA_ResultViews.Table;
    using AGATHA_ResultViews.Table.WholeGenomeView;
    using AGATHA_ResultViews.WholeGenomeView.Lib;

    public class WGVChromosomeCollection : IWGVChromosomeCollection
    {
        private readonly IWholeGenomeViewTabVM                _tabVM;
        /// <summary>
        /// The lookups keep every chromosome that shares a key, and the getters return the first
        /// one in array order.
        /// </summary>
        private          ILookup<int,    WGVChromosomeVM> _lookupByKey;
        private          ILookup<string, WGVChromosomeVM> _lookupByName;
        private          ILookup<string, WGVChromosomeVM> _lookupByShortname;

        public WGVChromosomeVM[] AllChromosomes
        {
            get;
            private set;
        }

        public GenomicLocation
                      WGVFullLocation
        {
            get;
            private set;
        }

        public WGVChromosomeCollection(IWholeGenomeViewTabVM tabVM)
        {
            _tabVM = tabVM;

            Reload();
        }

        public void
            Reload()
        {
            // A null model leaves all existing state untouched, including AllChromosomes and the
            // lookups.
            var chromosomes = _tabVM.ChromosomesModel;

            if (chromosomes == null)
            {
                return;
            }

            AllChromosomes = new WGVChromosomeVM[chromosomes.AllChromosomes.Length];

            // Running offset on the whole-genome axis where the next chromosome begins.
            var wgLength = 0L;

            // Even-indexed chromosomes get the blended light blue and odd ones get white, which
            // produces alternating bands.
            var background1 = Colors.LightBlue
                                    .GetAlphaBlendedColor(0.3);
            var background2 = Colors.White;

            // Padding is added to both ends, so each WGV span covers the chromosome length plus
            // 10,000,000.
            var padding = 5000000L;

            for (var i = 0; i < AllChromosomes.Length; i ++)
            {
                var    chr        = chromosomes.AllChromosomes[i];
                var    length     = chr.Location.Length;
                // For a chromosome at 1 to 1000 placed first, the padded span is -4,999,999 to
                // 5,001,000, and the WGV span starts at 0.
                var wgvChromosome = new WGVChromosomeVM(chr.Shortname,
                                                        chr.ChrKey,
                                                        i,
                                                        new GenomicLocation(wgLength, length + wgLength + padding * 2),
                                                        new GenomicLocation(chr.Location.Start - padding, chr.Location.Stop + padding),
                                                        chr.Location,
                                                        i % 2 == 0 ? background1 : background2);

                AllChromosomes[i] =  wgvChromosome;
                // Moves the offset past this chromosome's WGV span, so the next chromosome starts
                // after it.
                wgLength          += wgvChromosome.WGVLocation.Length+1;
            }

            // With no chromosomes, WGVFullLocation keeps its previous value.
            if (AllChromosomes.Length > 0)
            {
                WGVFullLocation = new GenomicLocation(AllChromosomes[0].WGVLocation.Start,
                                                      AllChromosomes[AllChromosomes.Length - 1].WGVLocation.Stop);
            }

            _lookupByKey = AllChromosomes                            .ToLookup(chr => chr.ChrKey);
            // Keys are lower-cased here and the getters lower-case their input, which makes name
            // and shortname lookups case-insensitive.
            _lookupByName = AllChromosomes                           .ToLookup(chr => chr.Name       .ToLowerInvariant());
            _lookupByShortname = AllChromosomes                      .ToLookup(chr => chr.Shortname  .ToLowerInvariant());
        }

        public WGVChromosomeVM GetChromosome(int chrKey)
        {
            // A missing key yields an empty group from the lookup, so this returns null.
            return _lookupByKey[chrKey].FirstOrDefault();
        }

        public WGVChromosomeVM GetChromosome(string chrShortname)
        {
            if (string.IsNullOrWhiteSpace(chrShortname))
            {
                return null;
            }

            var key = chrShortname.ToLowerInvariant();

            return _lookupByShortname[key].FirstOrDefault();
        }

        public WGVChromosomeVM GetChromosomeByChrName(string chrName)
        {
            if (string.IsNullOrWhiteSpace(chrName))
            {
                return null;
            }

            var key = chrName.ToLowerInvariant();

            return _lookupByName[key].FirstOrDefault();
        }

        /// <summary>
        /// Maps a chromosome position into whole-genome coordinates by offsetting from the padded
        /// start. For the first chromosome in the example above, position 1 gives 1 - (-4,999,999)
        /// + 0 = 5,000,000. An unknown chromosome yields long.MaxValue.
        /// </summary>
        private static long TranslatePosition(long position, WGVChromosomeVM chr)
        {
            if (chr != null)
            {
                return position - chr.PaddedChrLocation.Start + chr.WGVLocation.Start;
            }

            return long.MaxValue;
        }

        /// <summary>
        /// Range form of the same shift; an unknown chromosome yields the range -1 to -1.
        /// </summary>
        private static GenomicLocation TranslatePosition(long start, long stop, WGVChromosomeVM chr)
        {
            if (chr != null)
            {
                return new GenomicLocation(start - chr.PaddedChrLocation.Start + chr.WGVLocation.Start,
                                           stop - chr.PaddedChrLocation.Start + chr.WGVLocation.Start);
            }

            return new GenomicLocation(-1, -1);
        }

        public long TranslatePosition(long position, int chrKey)
        {
            var chr = GetChromosome(chrKey);

            return TranslatePosition(position, chr);
        }

        public long TranslatePosition(long position, string chrShortname)
        {
            var chr = GetChromosome(chrShortname);

            return TranslatePosition(position, chr);
        }

        public GenomicLocation TranslatePosition(long start, long stop, int chrKey)
        {
            var chr = GetChromosome(chrKey);

            return TranslatePosition(start, stop, chr);
        }

        public GenomicLocation TranslatePosition(long start, long stop, string chrShortname)
        {
            var chr = GetChromosome(chrShortname);

            return TranslatePosition(start, stop, chr);
        }

        /// <summary>
        /// Inverse of TranslatePosition: it finds the first chromosome whose WGV span contains the
        /// position, bounds included, and shifts by the same offsets. Positions outside every span
        /// return false, with both outputs set to zero.
        /// </summary>
        public bool TranslateWGVPositionToChrPosition(long wgvPosition, out int chrKey, out long chrPosition)
        {
            foreach (var chr in AllChromosomes)
            {
                if (wgvPosition >= chr.WGVLocation.Start && wgvPosition <= chr.WGVLocation.Stop)
                {
                    chrKey      = chr.ChrKey;
                    chrPosition = wgvPosition + chr.PaddedChrLocation.Start - chr.WGVLocation.Start;

                    return true;
                }
            }


            chrKey      = 0;
            chrPosition = 0;

            return false;
        }
    }
}
