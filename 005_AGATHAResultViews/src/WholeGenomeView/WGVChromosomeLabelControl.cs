/*
 * Draws the overlay above each chromosome of the whole-genome view: either a centred short-name
 * label per chromosome, or for wide chromosomes a bordered box with a base-position ruler.
 * OnRender asks WGVBackgroundControl for the on-screen rectangle of each visible chromosome and
 * maps genome-view coordinates to pixels through the scale from the Location property.
 * GetIdealTickInBase picks a tick step and GetTickFactor a unit for it. GetTicks then yields tick
 * positions inside the unpadded part of a chromosome. Text is drawn only when it fits the width
 * left for it.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using DataAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView {
	public class WGVChromosomeLabelControl : Control {
		/// <summary>
		/// Pixel width a chromosome needs before it gets a box and ruler in non-label mode;
		/// narrower ones draw nothing.
		/// </summary>
		private const int MIN_CHROMOSOME_LABEL_LENGTH = 350;
		/// <summary>
		/// Least pixel gap wanted between neighbouring ticks.
		/// </summary>
		private const int IDEAL_TICK_SPACING = 90;


		public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(
				"Location",
				typeof(GenomicLocation),
				typeof(WGVChromosomeLabelControl),
				new FrameworkPropertyMetadata(
					default(GenomicLocation),
					FrameworkPropertyMetadataOptions.AffectsRender));

		public GenomicLocation Location {
			get { return (GenomicLocation)GetValue(LocationProperty); }
			set { SetValue(LocationProperty, value); }
		}

		public static readonly DependencyProperty DrawLabelOnlyProperty = DependencyProperty.Register(
				"DrawLabelOnly",
				typeof(bool),
				typeof(WGVChromosomeLabelControl),
				new FrameworkPropertyMetadata(
					false,
					FrameworkPropertyMetadataOptions.AffectsRender));

		public bool DrawLabelOnly {
			get { return (bool)GetValue(DrawLabelOnlyProperty); }
			set { SetValue(DrawLabelOnlyProperty, value); }
		}

		protected override void OnRender(DrawingContext drawingContext) {
			int width = (int)ActualWidth;
			int height = (int)ActualHeight;
			// Nothing is drawn without the tab view model or with a collapsed size.
			if (!(DataContext is Table.WholeGenomeView.IWholeGenomeViewTabVM tabVM) || width <= 0 || height <= 0)
				return;
			GenomicLocation visibleWGVLocation = Location;
			var scaleX = visibleWGVLocation.GetWGVScaleX(width);
			if (scaleX <= 0)
				return;
			CultureInfo culture = CultureInfo.CurrentUICulture;
			Pen chromosomeBorderPen = ResourcesUtils.ToPen(Brushes.RoyalBlue);
			// A result of -1 means no usable step, which later turns off ticks and leaves the unit
			// factor at 1.
			long idealTickInBase = GetIdealTickInBase(width, visibleWGVLocation.Length);
			GetTickFactor(idealTickInBase, out long tickFactor, out string tickFactorSuffix);
			const double top = 0.5;
			// The half-pixel offsets put one-pixel lines on pixel centres so they are not blurred
			// across two pixels.
			double bottom = height + 0.5;

			var visibleChrs = WGVBackgroundControl.GetVisibleChromosomes(tabVM.Chromosomes, visibleWGVLocation, width, height, scaleX);
			Brush fabricFillBrush = ResourcesUtils.ToBrush(ResourcesUtils.GetAlphaColor(Colors.White, 0.75));

			bool drawLabelOnly = DrawLabelOnly;
			foreach ((Rect renderedChrArea, WGVChromosomeVM chr) in visibleChrs) {
				if (drawLabelOnly) {
					// GetFormattedText returns null when the name is wider than the chromosome's
					// area, and such names are skipped.
					FormattedText chrLabel = GetFormattedText(chr.Shortname, culture, Brushes.RoyalBlue, renderedChrArea.Width, true);
					if (chrLabel != null) {
						// Centres the label horizontally over the chromosome's rendered area.
						Point labelLocation = new(renderedChrArea.Left + renderedChrArea.Width / 2 - chrLabel.Width / 2, 0);
						drawingContext.DrawRectangle(fabricFillBrush,
							null,
							new Rect(Math.Round(labelLocation.X - 2), Math.Floor(labelLocation.Y), Math.Round(chrLabel.Width + 4), Math.Floor(chrLabel.Height)));

						drawingContext.DrawText(chrLabel, labelLocation);
					}
				}
				else if (renderedChrArea.Width >= MIN_CHROMOSOME_LABEL_LENGTH) {
					// Padding is how far the padded span reaches past the actual chromosome;
					// shifting the genome-view start and stop by it gives the unpadded span that
					// the box and ticks use.
					var chrLeftPadding = chr.ActualChrLocation.Start - chr.PaddedChrLocation.Start;
					var chrRightPadding = chr.PaddedChrLocation.Stop - chr.ActualChrLocation.Stop;
					var nonPaddedChrWGVStart = chrLeftPadding + chr.WGVLocation.Start;
					var nonPaddedChrWGVStop = chr.WGVLocation.Stop - chrRightPadding;
					int renderedWGVEnd = nonPaddedChrWGVStop > visibleWGVLocation.Stop ? width : Utils.FastRound((nonPaddedChrWGVStop - visibleWGVLocation.Start) * scaleX);
					// A start clipped by the left edge becomes -1, so the left border falls just
					// outside the control and no false edge shows.
					int renderedWGVStart = nonPaddedChrWGVStart < visibleWGVLocation.Start ? -1 : Utils.FastRound((nonPaddedChrWGVStart - visibleWGVLocation.Start) * scaleX);
					drawingContext.DrawRectangle(fabricFillBrush,
						chromosomeBorderPen,
						new Rect(renderedWGVStart + 0.5, 0.5, Math.Max(0, renderedWGVEnd - renderedWGVStart), height));

					if (idealTickInBase >= 0) {
						GenomicLocation visibleChrWGVLocation = new(Math.Max(visibleWGVLocation.Start, chr.WGVLocation.Start), Math.Min(visibleWGVLocation.Stop, chr.WGVLocation.Stop));
						if (visibleChrWGVLocation.Start < visibleChrWGVLocation.Stop) {
							// Only the part of the chromosome inside the visible range is searched
							// for ticks.
							foreach ((long tickInWgv, long tickInBase) in GetTicks(visibleChrWGVLocation, chr, idealTickInBase, chrLeftPadding, nonPaddedChrWGVStart)) {
								if (tickInWgv < visibleWGVLocation.Start || tickInWgv > visibleWGVLocation.Stop)
									continue;

								double tickLeft = Utils.FastRound((tickInWgv - visibleWGVLocation.Start) * scaleX) + 0.5;
								// The label may use the room up to the box's right end; when it
								// does not fit, the tick line is left out too.
								FormattedText tickLabel = GetFormattedText(GetTickString(tickInBase, tickFactor, tickFactorSuffix),
																		   culture,
																		   Brushes.RoyalBlue,
																		   renderedWGVEnd - tickLeft - 2,
																		   true);
								if (tickLabel != null) {
									drawingContext.DrawLine(chromosomeBorderPen, new Point(tickLeft, top), new Point(tickLeft, bottom));
									drawingContext.DrawText(tickLabel, new Point(tickLeft + 2, 0));
								}
							}
						}
					}
				}
			}

			base.OnRender(drawingContext);
		}

		private string GetTickString(long tickInBase, long tickFactor, string tickFactorSuffix) {
			// Zero and unscaled counts are printed as plain grouped numbers, with no unit suffix.
			if (tickFactor == 1 || tickInBase == 0)
				return tickInBase.ToString("N0");

			// Integer division drops the remainder: with a factor of 1000, 250,000 prints as "250
			// kb".
			return (tickInBase / tickFactor).ToString("N0") + tickFactorSuffix;
		}

		#region Tick Helper Methods
		/// <summary>
		/// Picks the unit from the tick step, so labels keep short numbers: a step of 100,000 is at
		/// least 10,000 and gives factor 1000 with " kb"; below 10,000 raw bases are used.
		/// </summary>
		private void GetTickFactor(long idealTickInBase, out long factor, out string factorSuffix) {
			if (idealTickInBase >= 10000000000) {
				factor = 1000000000;
				factorSuffix = " gb";
			}
			else if (idealTickInBase >= 10000000) {
				factor = 1000000;
				factorSuffix = " mb";
			}
			else if (idealTickInBase >= 10000) {
				factor = 1000;
				factorSuffix = " kb";
			}
			else {
				factor = 1;
				factorSuffix = null;
			}
		}

		private IEnumerable<Tuple<long, long>> GetTicks(GenomicLocation visibleChrWGVLocation, WGVChromosomeVM chr, long idealTickInBase, long chrLeftPadding, long nonPaddedChrWGVStart) {
			// Starts one step before the step that holds the visible start (integer division
			// truncates), so no tick is missed. Example: visible start 250,000 past the unpadded
			// start with step 100,000 gives index 1; offsets 100,000 and 200,000 are skipped and
			// 300,000 is the first yielded.
			long index = (visibleChrWGVLocation.Start - nonPaddedChrWGVStart) / idealTickInBase - 1;
			while (true) {
				// The index advances before any continue, so skipping never repeats a position.
				var tickInWgv = idealTickInBase * index++ + nonPaddedChrWGVStart;
				if (tickInWgv < visibleChrWGVLocation.Start)
					continue;

				// Tick offset counted from the unpadded start, checked against the actual
				// chromosome bounds below.
				var tickInBase = tickInWgv - chr.WGVLocation.Start - chrLeftPadding;
				if (tickInWgv > visibleChrWGVLocation.Stop)
					break;

				if (tickInBase > chr.ActualChrLocation.Stop)
					break;

				if (tickInBase < chr.ActualChrLocation.Start)
					continue;

				yield return new Tuple<long, long>(tickInWgv, tickInBase);
			}
		}

		private static long GetIdealTickInBase(int availableWidth, long visibleChrLength) {
			// Width divided by length is pixels per base, so multiplying a candidate step by it
			// gives its pixel spacing. Example: 900 pixels over 1,000,000 bases gives 0.0009, and
			// the first 1-2-5 step reaching 90 pixels is 100,000.
			double basesPerPixel = (double)availableWidth / visibleChrLength;
			// A zero visible length gives infinity and a negative one a negative ratio; both
			// return -1.
			if (basesPerPixel <= 0 || double.IsInfinity(basesPerPixel))
				return -1;

			// 1 2 5 pattern times in exponenet of 10
			var interval = new int[] { 1, 2, 5 };
			long exponent = 1;
			for (int i = 0; i < 10000; ++i) {
				for (int j = 0; j < interval.Length; ++j) {
					long idealTickBase = exponent * interval[j];
					if (idealTickBase * basesPerPixel >= IDEAL_TICK_SPACING) {
						return idealTickBase;
					}
				}
				exponent *= 10;
			}

			return -1;
		}
		#endregion


		private FormattedText GetFormattedText(string text,
										CultureInfo culture,
										Brush brush,
										double availableWidth,
										bool isBold) {
			FormattedText formattedText = GetFormattedText(text, culture, 11, brush, isBold);
			// Keeps two pixels of slack; text wider than that returns null, and callers skip
			// drawing it.
			return formattedText.Width <= availableWidth - 2 ? formattedText : null;
		}

		private FormattedText GetFormattedText(string text,
										CultureInfo culture,
										int fontSize,
										Brush brush,
										bool isBold) => new FormattedText(text,
																culture,
																FlowDirection.LeftToRight,
																isBold ? ResourcesUtils.DefaultTypefaceBold : ResourcesUtils.DefaultTypeface,
																fontSize,
																brush,
																ResourcesUtils.GetPixelsPerDip(this)) { Trimming = TextTrimming.None, MaxLineCount = 1 };
	}
}
