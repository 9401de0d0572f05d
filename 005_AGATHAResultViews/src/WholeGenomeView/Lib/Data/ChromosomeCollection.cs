using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Library.Comparers;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Data
{
    /// <summary>
    /// The chromosomes of a whole genome view, in genome order (numbered chromosomes by number,
    /// then the named ones). A numbered chromosome's key is its number; the named ones follow on
    /// from the largest number (at least 22), so X is 23 and Y 24 in a human genome.
    /// </summary>
    public class ChromosomeCollection : IChromosomeCollection
    {
        public ChromosomeCollection(IDictionary<string, GenomicLocation> locationsByShortname)
        {
            var names = locationsByShortname.Keys.ToList();
            names.Sort(new ChromosomePositionComparer());

            var nextKey = Math.Max(22, names.Select(name => int.TryParse(name, out var number) ? number : 0).DefaultIfEmpty(0).Max()) + 1;
            var chromosomes = new List<ChromosomeInfo>(names.Count);
            foreach (var name in names)
            {
                var key = int.TryParse(name, out var number) ? number : nextKey++;
                chromosomes.Add(new ChromosomeInfo(name, key, locationsByShortname[name]));
            }

            AllChromosomes = chromosomes.ToArray();
            MaxChrByte = AllChromosomes.Length == 0 ? 0 : AllChromosomes.Max(chr => chr.ChrKey);
        }

        public ChromosomeInfo[] AllChromosomes { get; }

        public int MaxChrByte { get; }

        /// <summary>
        /// The short name of a chromosome name: "chr1" and "1" give "1".
        /// </summary>
        public static string GetShortname(string chrName)
        {
            if (chrName == null)
            {
                return null;
            }

            var name = chrName.Trim();
            return name.StartsWith("chr", StringComparison.OrdinalIgnoreCase) ? name.Substring(3) : name;
        }
    }
}
