/*
 * Picks the plot colour for a genotype. Names that parse case-insensitively as a ClusterGenoType
 * get a fixed colour. Any other name goes to a multiallelic path. That path greys out genotypes
 * that do not occur in the calls. It colours the rest from a shared indexed palette, using the
 * genotype's group position among the distinct genotypes of the calls and cluster genotypes.
 */
using System;
using System.Linq;
using System.Windows.Media;
using AGATHA_ResultViews.ClusterGraph.Multiallelic;
using DataAccess;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class EllipseColorConverter
    {
        public static Color GetGenoTypeColor(string genotype, string[] clusterGenotypes, string[] calls)
        {
            // Enum.TryParse also accepts numeric strings, so a string such as "7" parses, and a
            // value that is not a named member falls to the default branch and is drawn black.
            if (Enum.TryParse(genotype, true, out ClusterGenoType genotypeEnum))
            {
                switch (genotypeEnum)
                {
                    case ClusterGenoType.AA:
                        return Colors.Red;
                    case ClusterGenoType.AB:
                        return Colors.Gold;
                    case ClusterGenoType.BB:
                        return Colors.Blue;
                    case ClusterGenoType.A:
                        return Color.FromRgb(0xFC, 0x92, 0x72);
                    case ClusterGenoType.B:
                        return Color.FromRgb(0x9E, 0xCA, 0xE1);
                    case ClusterGenoType.OTV:
                        return Colors.Aquamarine;
                    case ClusterGenoType.Other:
                        return Colors.Black;
                    default:
                        return Colors.Black;
                }
            }

            return GetMaGenotypeColor(genotype, clusterGenotypes, calls);
        }

        private static Color GetMaGenotypeColor(string genotype, string[] clusterGenotypes, string[] calls)
        {
            // A genotype that no sample was called with cannot be placed in a group, so it gets a
            // neutral grey instead of a palette slot.
            if (!calls.Contains(genotype))
            {
                return Colors.LightGray; 
            }

            GenotypesEnumerator genotypesEnumerator = new GenotypesEnumerator();
            Color[] indexedPalette = GenotypeColorPaletteProvider.GetIndexedPalette();
            // The group index is used directly to index the palette, so it has to fall within the
            // palette's length.
            var index = GenotypeToGroupIndexConverter.Convert(genotype, genotypesEnumerator.EnumerateDistinctGenotypes(calls.ToArray(), clusterGenotypes.ToArray()));

            return indexedPalette[index];
        }
    }
}
