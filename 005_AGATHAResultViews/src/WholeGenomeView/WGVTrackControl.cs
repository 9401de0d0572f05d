/*
 * Draws one whole-genome track in WPF: a dashed baseline and grid, the bitmap and labels produced
 * by the WGVTrackVM in DataContext, a Y-axis scale and a loading overlay. OnDraw does a full draw.
 * It asks the view model for a fresh bitmap and records the location, Y range and refresh counter
 * it drew with, and ShouldDrawImmediately reports when any of those three differ from the current
 * properties. OnDrawCache redraws from the last bitmap without calling the view model, and OnDraw
 * takes that path itself while IsLoading is set. Both paths share the grid, scale and text
 * helpers, which convert values to pixels with the same yScale and top margin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DataAccess;
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;

namespace AGATHA_ResultViews.WholeGenomeView
{
	public class WGVTrackControl : DelayedGraphControl
	{

		/// <summary>
		/// Scale backgrounds: DrawYScale uses the second brush when the view model's data type
		/// reports IsFrozen and the first brush otherwise.
		/// </summary>
		protected static readonly Brush _scaleBackgroundBrush = ResourcesUtils.ToBrush( ResourcesUtils.GetAlphaColor(Colors.White, 0.75) );
		protected static readonly Brush _scaleBackgroundBrush2 = ResourcesUtils.ToBrush( Color.FromArgb(200, 239, 249, 255) );

		/// <summary>
		/// These values come from the last full draw, together with _lastRangeY and
		/// _lastRefreshFlag. This one is null until then, so ShouldDrawImmediately returns true
		/// until OnDraw has recorded a draw.
		/// </summary>
		GenomicLocation? _lastLocation = null;
		/// <summary>
		/// Holds the last bitmap the view model returned. It is replaced only by a non-null result,
		/// so a draw that yields no bitmap leaves the older one for OnDrawCache.
		/// </summary>
		BitmapSource _cachedBitmap = null;
		static readonly Pen DashedPen;
		static readonly Pen BlackPen;

		int _lastRefreshFlag = 0;

		#region DependencyProperty

		/// <summary>
		/// Visible value range. A range with Min &gt;= Max makes both draw paths return without
		/// drawing anything.
		/// </summary>
		public GraphRange RangeY
		{
			get { return (GraphRange)GetValue( RangeYProperty ); }
			set { SetValue( RangeYProperty, value ); }
		}
		public static readonly DependencyProperty RangeYProperty =
			DependencyProperty.Register( "RangeY", typeof( GraphRange ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender ) );

		GraphRange _lastRangeY = GraphRange.Default;


		/// <summary>
		/// Compared with _lastRefreshFlag, so changing it to any other value makes
		/// ShouldDrawImmediately return true even when the location and range are unchanged.
		/// </summary>
		public int RefreshFlag
		{
			get { return (int)GetValue( RefreshFlagProperty ); }
			set { SetValue( RefreshFlagProperty, value ); }
		}
		public static readonly DependencyProperty RefreshFlagProperty =
			DependencyProperty.Register( "RefreshFlag", typeof( int ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// 縦方向のメモリ線の数。1以下だったらメモリ線は無し。
		/// </summary>
		public int NumOfTicksY
		{
			get { return (int)GetValue( NumOfTicksYProperty ); }
			set { SetValue( NumOfTicksYProperty, value ); }
		}
		public static readonly DependencyProperty NumOfTicksYProperty =
			DependencyProperty.Register( "NumOfTicksY", typeof( int ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( 5, FrameworkPropertyMetadataOptions.AffectsRender ) );


		public bool DrawGridY
		{
			get { return (bool)GetValue( DrawGridYProperty ); }
			set { SetValue( DrawGridYProperty, value ); }
		}
		public static readonly DependencyProperty DrawGridYProperty =
			DependencyProperty.Register( "DrawGridY", typeof( bool ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.AffectsRender ) );


		public bool DrawScaleY
		{
			get { return (bool)GetValue( DrawScaleYProperty ); }
			set { SetValue( DrawScaleYProperty, value ); }
		}
		public static readonly DependencyProperty DrawScaleYProperty =
			DependencyProperty.Register( "DrawScaleY", typeof( bool ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( true, FrameworkPropertyMetadataOptions.AffectsRender ) );


		public GenomicLocation Location
		{
			get { return (GenomicLocation)GetValue( LocationProperty ); }
			set { SetValue( LocationProperty, value ); }
		}
		public static readonly DependencyProperty LocationProperty =
			DependencyProperty.Register( "Location", typeof( GenomicLocation ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( default( GenomicLocation ), FrameworkPropertyMetadataOptions.AffectsRender ) );


		/// <summary>
		/// When set, OnDraw only replays the cached bitmap and the loading overlay and does not ask
		/// the view model for a new bitmap.
		/// </summary>
		public bool IsLoading
		{
			get { return (bool)GetValue( IsLoadingProperty ); }
			set { SetValue( IsLoadingProperty, value ); }
		}
		public static readonly DependencyProperty IsLoadingProperty =
			DependencyProperty.Register( "IsLoading", typeof( bool ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.AffectsRender ) );


		/// <summary>
		/// Nullは表示しない。
		/// </summary>
		public double? BaseLine
		{
			get { return (double?)GetValue( BaseLineProperty ); }
			set { SetValue( BaseLineProperty, value ); }
		}
		public static readonly DependencyProperty BaseLineProperty =
			DependencyProperty.Register( "BaseLine", typeof( double? ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );

		/// <summary>
		/// double値表示における小数点の桁数
		/// </summary>
		public int RoundValueDecimals
		{
			get { return (int)GetValue( RoundValueDecimalsProperty ); }
			set { SetValue( RoundValueDecimalsProperty, value ); }
		}
		public static readonly DependencyProperty RoundValueDecimalsProperty =
			DependencyProperty.Register( "RoundValueDecimals", typeof( int ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( 3, FrameworkPropertyMetadataOptions.AffectsRender ) );


		/// <summary>
		/// Only Top and Bottom are read. They shrink the pixel height used for yScale, and every
		/// grid line, baseline and tick is shifted down by Top.
		/// </summary>
		public Thickness YMargin
		{
			get { return (Thickness)GetValue( YMarginProperty ); }
			set { SetValue( YMarginProperty, value ); }
		}
		public static readonly DependencyProperty YMarginProperty =
			DependencyProperty.Register( "YMargin", typeof( Thickness ), typeof( WGVTrackControl ),
				new FrameworkPropertyMetadata( new Thickness( 0, 0, 0, 0 ), FrameworkPropertyMetadataOptions.AffectsRender ) );


		/// <summary>
		/// Appends "%" to each scale label; the values themselves are not rescaled.
		/// </summary>
		public bool UsePercentage
		{
			get { return (bool)GetValue( UsePercentageProperty ); }
			set { SetValue( UsePercentageProperty, value ); }
		}
		public static readonly DependencyProperty UsePercentageProperty =
			DependencyProperty.Register( "UsePercentage", typeof( bool ), typeof( WGVTrackControl ),
		new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.AffectsRender ) );



		#endregion


		/// <summary>
		/// The pens are frozen once and shared by every instance; a frozen WPF Freezable cannot
		/// change and can be used from any thread.
		/// </summary>
		static WGVTrackControl()
		{
			DashedPen = new Pen(Brushes.Silver, 1);
			DashedPen.DashStyle = new DashStyle( new double[] { 4, 4 }, 0);
			DashedPen.Freeze();

			BlackPen = new Pen(Brushes.Black, 1);
			BlackPen.Freeze();
		}

		/// <summary>
		/// True when the location, Y range or refresh counter differ from those recorded by the
		/// last full draw in OnDraw.
		/// </summary>
		protected override bool ShouldDrawImmediately()
		{
			return (_lastLocation != Location || _lastRangeY != RangeY || _lastRefreshFlag != RefreshFlag);
		}

		protected override void OnDraw( DrawingContext drawingContext, int width, int height )
		{
			WGVTrackVM vm = DataContext as WGVTrackVM;
			GraphRange rangeY = RangeY;
			GenomicLocation location = Location;
			if (vm == null ||
				rangeY.Min >= rangeY.Max)
				return;

			// The last-drawn values are recorded only after this check, so while loading
			// ShouldDrawImmediately keeps reporting the pending change.
			if (IsLoading)
			{
				// ローディング中
				OnDrawCache(drawingContext, width, height );
				return;
			}

			_lastLocation = location;
			_lastRangeY = rangeY;
			_lastRefreshFlag = RefreshFlag;

			Thickness yMargin = YMargin;
			// Pixels per Y unit: with height 100, margins 5 and 5 and range 0..10, yScale is 90 /
			// 10 = 9.
			double yScale = (height - yMargin.Top - yMargin.Bottom) / (rangeY.Max - rangeY.Min); // Y軸の値をピクセルの比率
			double xScale = location.GetScaleX( width );   // X軸の値をピクセルの比率
			if (xScale <= 0 || yScale <= 0)
				return;

			// The grid comes first so the track bitmap, drawn next over the whole area, lies on
			// top of it.
			DrawBaseLineAndYGrid( drawingContext, yScale,  width, height, rangeY, yMargin.Top );

			WGVTrackItemLabelList resultLabels;
			// The view model builds the bitmap for the current location and scales and fills
			// resultLabels in the same call.
			BitmapSource resultBitmap = vm.GetBitmapSource(width, height, location, rangeY, xScale, yScale, out resultLabels);
			if (resultBitmap != null)
			{
				drawingContext.DrawImage( resultBitmap, new Rect(0, 0, width, height ) );

				// for Caching
				_cachedBitmap = resultBitmap;
			}

			// Labelの描画
			if (resultLabels != null && resultLabels.Count > 0)
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				Brush wgvBlackBrush = resultLabels.Brush;
				int fontSize = resultLabels.FontSize;
				foreach (var wgvLabel in resultLabels)
				{					
					// Labels under 10 px wide are skipped. The others are trimmed with an ellipsis
					// to 3 px less than their box and centred in it; for example, Left 20, Width
					// 40 and text width 30 give x = 20 + 20 - 15 = 25. Text lying wholly left of 0
					// or right of width is not drawn.
					if (!String.IsNullOrEmpty(wgvLabel.LabelText))
					{
						if (wgvLabel.Location.Width >= 10)
						{
							var text = GetFormattedText(wgvLabel.LabelText, culture, wgvBlackBrush, fontSize);
							text.Trimming = TextTrimming.CharacterEllipsis;
							text.MaxTextWidth = wgvLabel.Location.Width - 3;

							double x = wgvLabel.Location.Left + wgvLabel.Location.Width / 2.0 - text.Width / 2;
							if (x + text.Width >= 0 && x <= width)
							{
								drawingContext.DrawText(text, new Point(x, wgvLabel.Location.Top));
							}
						}
					}
				}
			}

			// The scale is drawn after the bitmap and labels so it stays above them; a frozen data
			// type switches its background brush.
			DrawYScale( drawingContext, yScale,  width, height, rangeY, vm.TrackDataType != null && vm.TrackDataType.IsFrozen, yMargin.Top, yMargin.Bottom );

			// ぐるぐる描画
			if (vm.IsLoading)
			{
				// Drawn last so the box sits above the bitmap, labels and scale.
				DrawLoading(drawingContext, width, height);
			}
		}

		/// <summary>
		/// ローディング中の描画
		/// </summary>
		private void DrawLoading(DrawingContext drawingContext, int width, int height)
		{
			FormattedText text = GetFormattedText("Loading...", CultureInfo.CurrentUICulture, Brushes.White, 14);
			// The text is centred in the control and rounded to whole pixels. The grey box behind
			// it extends 10 px left and right and 4 px above and below.
			Rect r = new Rect(Utils.FastRound(width / 2.0 - text.Width / 2),
								Utils.FastRound(height / 2.0 - text.Height / 2),
								Utils.FastRound(text.Width),
								Utils.FastRound(text.Height));
			drawingContext.DrawRectangle( Brushes.DimGray, null, new Rect( r.X - 10, r.Y - 4, r.Width + 20, r.Height + 8 ) );
			drawingContext.DrawText( text, new Point( r.Left, r.Top ) );
		}

		/// <summary>
		/// 前回描画したグラフとlocationを元に計算したXScale、RangeYを元に前回のキャッシュのみで描画を行う
		/// </summary>
		protected override void OnDrawCache(DrawingContext drawingContext, int width, int height)
		{
			WGVTrackVM vm = DataContext as WGVTrackVM;
			GraphRange rangeY = RangeY;
			GenomicLocation location = Location;
			// Besides the checks OnDraw makes, this path also returns for an empty or reversed
			// location (Start >= Stop) before xScale divides by its length.
			if (vm == null || rangeY.Min >= rangeY.Max || location.Start >= location.Stop)
				return;

			double xScale = (double)width / location.Length;
			Thickness yMargin = YMargin;
			double yScale = (height - yMargin.Top - yMargin.Bottom) / (rangeY.Max - rangeY.Min); // Y軸の値をピクセルの比率
			if (xScale <= 0 || yScale <= 0)
				return;

			DrawBaseLineAndYGrid( drawingContext, yScale, width, height, rangeY, yMargin.Top );

			// Until a full draw has produced a bitmap, only the grid, scale and overlay appear.
			if (_cachedBitmap != null)
			{
				drawingContext.DrawImage( _cachedBitmap, new Rect( 0, 0, width, height ) );
			}

			DrawYScale( drawingContext, yScale,  width, height, rangeY, vm.TrackDataType != null && vm.TrackDataType.IsFrozen, yMargin.Top, yMargin.Bottom );

			// Here the control's IsLoading decides the overlay, not the view model's, so the
			// cached view always shows it while OnDraw routes loading draws here.
			if (IsLoading)
			{
				DrawLoading(drawingContext, width, height);
			}
		}

		/// <summary>
		/// Draws the dashed baseline, then a dashed line per tick when DrawGridY is on and
		/// NumOfTicksY is above 1. DrawYScale computes the same tick values, so grid lines and
		/// labels line up.
		/// </summary>
		private void DrawBaseLineAndYGrid( DrawingContext drawingContext, double yScale, int width, int height, GraphRange rangeY, double yOffset )
		{
			double? baseLine = BaseLine;
			bool drawY = DrawGridY;
			bool drawScaleY = DrawScaleY;
			if (baseLine != null)
			{
				double yline;
				// A NaN baseline means the vertical middle. Otherwise the value is measured down
				// from Max, and 0.5 is added so a 1 px line falls on a pixel centre; for example,
				// Max 10, baseline 0, yScale 9 and top margin 5 give 95.5.
				if (double.IsNaN( (double)baseLine ))
					yline = Math.Round( height / 2.0 ) + 0.5;
				else
					yline = Math.Round( (rangeY.Max - (double)baseLine) * yScale ) + yOffset + 0.5;

				if (yline >= 0 && yline < height)
				{
					// Lines start right of the scale strip at x 21 when the scale is shown, and at
					// x 5 otherwise.
					double xBase = drawScaleY == true ? 21 : 5;
					drawingContext.DrawLine( DashedPen, new Point( xBase + 0.5, yline ), new Point( width + 0.5, yline ) );
				}
			}

			int numY = NumOfTicksY;
			if (numY <= 1 || !drawY)
				return;

			int round = RoundValueDecimals;
			// With no decimals and a span under 10, one tick per whole unit replaces NumOfTicksY;
			// for example, range 0..4 gives 5 ticks one unit apart.
			if (round == 0 && rangeY.Max - rangeY.Min < 10)
			{
				numY = (int)(rangeY.Max - rangeY.Min) + 1;
			}
			double valN = (rangeY.Max - rangeY.Min) / (numY - 1);
			double val1 = 0;
			for (int i = 0; i <= numY - 1; i++)
			{
				double val = rangeY.Max - valN * i;
				// A negative RoundValueDecimals leaves the values unrounded.
				if (round >= 0)
					val = Math.Round( val, round );
				// Values fall from Max, so comparing with the last drawn value skips ticks that
				// round to the same number. With no decimals, range 0..11 and 20 ticks, 10.42 and
				// 9.84 both become 10 and only the first gets a line. Lines are placed at the
				// rounded value.
				if (i == 0 || val != val1)
				{
					val1 = val;
					double yline = Math.Round( (rangeY.Max - val) * yScale ) + yOffset + 0.5;
					double xBase = drawScaleY == true ? 19 + 2.5 : 3 + 2.5;
					drawingContext.DrawLine( DashedPen, new Point( xBase, yline ), new Point( width + 0.5, yline ) );
				}
			}
		}

		/// <summary>
		/// Draws the scale strip and axis at x 4 to 10, then a tick mark and label for each
		/// distinct tick value, using the same tick rules as DrawBaseLineAndYGrid.
		/// </summary>
		private void DrawYScale(DrawingContext drawingContext, double yScale, int width, int height, GraphRange rangeY, bool isFrozen, double yMarginTop, double yMarginBottom )
		{
			bool drawScaleY = DrawScaleY;
			int numY = NumOfTicksY;
			if (numY <= 1 || !drawScaleY)
				return;

			int round = RoundValueDecimals;
			if (round == 0 && rangeY.Max - rangeY.Min < 10)
			{
				numY = (int)(rangeY.Max - rangeY.Min) + 1;
			}
			double valN = (rangeY.Max - rangeY.Min) / (numY - 1);

			CultureInfo culture = CultureInfo.CurrentUICulture;
			Brush backBrush = isFrozen == true ? _scaleBackgroundBrush2 : _scaleBackgroundBrush;
			if (drawScaleY)
			{
				drawingContext.DrawRectangle(backBrush, null, new Rect(4, yMarginTop - 1, 6, height - yMarginTop - yMarginBottom + 2));
				drawingContext.DrawLine(BlackPen, new Point(5.5, yMarginTop), new Point(5.5, height - yMarginBottom + .5));
			}

			bool usePercentage = UsePercentage;
			Rect? lastTextRect = null;
			double val1 = 0;
			for (int i = 0; i <= numY - 1; i++)
			{
				double val = rangeY.Max - valN * i;
				if (round >= 0)
					val = Math.Round( val, round );
				if (i == 0 || val != val1)
				{
					val1 = val;
					double yline = Math.Round( (rangeY.Max - val) * yScale ) + yMarginTop + .5;
					string str = usePercentage ? val.ToString() + "%" : val.ToString();
					FormattedText text = GetFormattedText( str, culture, Brushes.Black);
					// The label starts at x 11, just right of the tick mark, and is vertically
					// centred on its line.
					Point pt = new Point(Math.Round( 11.0 ), Math.Round( yline - 0.5 - text.Height / 2 ));
					Rect rectText = new Rect(pt.X, pt.Y + 1, text.Width, text.Height - 2);
					// A label overlapping the previously drawn label is skipped together with its
					// tick mark. Only the last drawn label is checked.
					if (lastTextRect == null || !rectText.IntersectsWith( (Rect)lastTextRect ))
					{
						// Each label gets its own background patch so it stays readable over the
						// bitmap.
						drawingContext.DrawRectangle( backBrush, null, new Rect( Utils.FastRound( pt.X ) - 1, Utils.FastRound( pt.Y ) + 1, Utils.FastRound( text.Width ) + 2, Utils.FastRound( text.Height ) - 2 ) );
						drawingContext.DrawLine(BlackPen, new Point(5.5, yline), new Point(9, yline));
						drawingContext.DrawText(text, pt);
						lastTextRect = rectText;
					}
				}
			}
		}

		/// <summary>
		/// Text built here is one line and untrimmed unless the caller changes Trimming afterwards,
		/// as OnDraw does for labels. Pixels per dip come from this control, so text follows the
		/// display scaling.
		/// </summary>
		protected FormattedText GetFormattedText(string text, CultureInfo culture, Brush brush, double fontSize = 11)
		{
			return new FormattedText(text, culture, FlowDirection.LeftToRight, ResourcesUtils.DefaultTypeface, fontSize, brush, ResourcesUtils.GetPixelsPerDip(this))
			{
				Trimming = TextTrimming.None,
				MaxLineCount = 1
			};
		}

	}

	/// <summary>
	/// Text and pixel box of one label, returned by a view model along with its bitmap. OnDraw
	/// centres the text horizontally in Location and uses Location.Top as the text's top.
	/// </summary>
	public class WGVTrackItemLabel
	{
		public string LabelText
		{
			get;
		}
		public System.Drawing.Rectangle Location
		{
			get;
		}

		public WGVTrackItemLabel(string labelText, System.Drawing.Rectangle location)
		{
			LabelText = labelText;
			Location = location;
		}
	}

	/// <summary>
	/// Holds labels plus the brush and font size OnDraw uses for all of them; the parameterless
	/// constructor gives black and 8.
	/// </summary>
	public class WGVTrackItemLabelList : List<WGVTrackItemLabel>
	{
		public int FontSize { get; set; }
		public Brush Brush { get; set; }

		public WGVTrackItemLabelList() : this( Brushes.Black, 8 )
		{
		}
		public WGVTrackItemLabelList(Brush b, int fontSize )
		{
			Brush = b;
			FontSize = fontSize;
		}
	}
}
