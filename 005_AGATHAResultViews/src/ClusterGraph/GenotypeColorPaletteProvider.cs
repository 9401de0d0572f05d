/*
 * Builds one shared 22-entry color array, indexed by genotype group index, once in the static
 * constructor. All slots start black. Each named genotype is written at the index
 * GenotypeToGroupIndexConverter returns for it. Indices 10 to 21 are then set directly. Because
 * the direct writes come last, they win over any genotype that maps into that range.
 */
using System.Linq;
using System.Windows.Media;

namespace AGATHA_ResultViews.ClusterGraph
{
    internal static class GenotypeColorPaletteProvider
    {
        private static readonly Color[] Palette;

        static GenotypeColorPaletteProvider()
        {
            // Size 22 covers indices 0 to 21. The direct assignments below reach index 21, so a
            // smaller size would throw IndexOutOfRangeException.
            Palette = GetDefaultColorsPalette(22);

            DefineColorForGenotype("AA", Color.FromRgb(255, 000, 000));
            DefineColorForGenotype("A", Color.FromRgb(252, 146, 114));
            DefineColorForGenotype("AB", Color.FromRgb(255, 204, 000));
            DefineColorForGenotype("BB", Color.FromRgb(000, 000, 255));
            DefineColorForGenotype("B", Color.FromRgb(158, 202, 225));
            DefineColorForGenotype("NoCall", Color.FromRgb(128, 128, 128));
            DefineColorForGenotype("NoCall_1", Color.FromRgb(217, 217, 217));
            DefineColorForGenotype("ZeroCN", Color.FromRgb(255, 255, 255));
            DefineColorForGenotype("OTV", Color.FromRgb(102, 255, 204));
            DefineColorForGenotype("OTV_1", Color.FromRgb(171, 255, 227));
            DefineColorForIndex(10, Colors.Lime);
            DefineColorForIndex(11, Colors.Magenta);
            DefineColorForIndex(12, Colors.Navy);
            DefineColorForIndex(13, Colors.DarkGreen);
            DefineColorForIndex(14, Colors.MediumOrchid);
            DefineColorForIndex(15, Colors.DarkGoldenrod);
            DefineColorForIndex(16, Colors.DeepPink);
            DefineColorForIndex(17, Colors.DarkOliveGreen);
            DefineColorForIndex(18, Colors.DarkOrange);
            DefineColorForIndex(19, Colors.Crimson);
            DefineColorForIndex(20, Colors.Black);
            DefineColorForIndex(21, Colors.SaddleBrown);
        }

        private static void DefineColorForIndex(int index, Color color)
        {
            Palette[index] = color;
        }

        private static void DefineColorForGenotype(string genotype, Color color)
        {
            // A converter result outside 0 to 21 throws IndexOutOfRangeException while the static
            // constructor runs.
            int index = GenotypeToGroupIndexConverter.Convert(genotype);
            Palette[index] = color;
        }

        public static Color[] GetIndexedPalette()
        {
            // Returns the shared array itself, so a write by any caller changes the colors for
            // every user.
            return Palette;
        }

        private static Color[] GetDefaultColorsPalette(int maxIndex)
        {
            // Gives maxIndex entries, indices 0 to maxIndex-1, so any slot never assigned draws
            // black.
            return Enumerable.Range(0, maxIndex).Select(index => Colors.Black).ToArray();
        }
    }
}
