/*
 * Read-only description of one chromosome in the whole-genome view: its short name, key, its span
 * in genome-view coordinates, and its padded and actual spans. The background brush is made once
 * from the colour, and IsPrimaryColor alternates with even and odd Index so neighbouring
 * chromosomes can be told apart.
 */
using AGATHA_ResultViews.WholeGenomeView.Lib;
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace AGATHA_ResultViews.WholeGenomeView {
	public class WGVChromosomeVM : AGATHA_Resources.BaseVM {
		public WGVChromosomeVM(string shortname, int chrKey, int index, GenomicLocation wgvLocation, GenomicLocation paddedChrLocation, GenomicLocation actualChrLocation, Color color) {
			Shortname = shortname;
			ChrKey = chrKey;
			Index = index;
			WGVLocation = wgvLocation;
			PaddedChrLocation = paddedChrLocation;
			ActualChrLocation = actualChrLocation;
			Color = color;
			Background = AGATHA_Resources.ResourcesUtils.ToBrush(color);
		}

		public string Name => "chr" + Shortname;
		public string Shortname { get; }
		private int Index { get; }
		public int ChrKey { get; }
		public GenomicLocation WGVLocation { get; }
		public GenomicLocation PaddedChrLocation { get; }
		public GenomicLocation ActualChrLocation { get; }
		public Color Color { get; }
		public bool IsPrimaryColor => Index % 2 == 0;
		public Brush Background { get; }
	}
}
