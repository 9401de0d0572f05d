/*
 * Keeps pixels in a managed int array that is pinned in memory, and builds a GDI+ Bitmap on that
 * same memory, so array writes need no locking to reach the Bitmap. Drawing methods write packed
 * 32-bit ints at index x + y * Width. Lines skip pixels outside the bitmap, while rectangles and
 * ellipses clamp their spans to the edges. ToBitmapSource converts the pixels through a temporary
 * GDI handle. Dispose releases the Bitmap and unpins the array.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Graph
{
	public class DirectBitmap : IDisposable
	{
		public Bitmap Bitmap => _bitmap;
		public readonly int Height;
		public readonly int Width;
		protected GCHandle BitsHandle { get; private set; }

		private readonly Bitmap _bitmap;
		private readonly int[] _bits;
		private bool _disposed;

		public DirectBitmap( int width, int height )
		{
			Width = width;
			Height = height;
			_bits = new int[ width * height ];
			BitsHandle = GCHandle.Alloc( _bits, GCHandleType.Pinned );
			// The stride of width * 4 matches one int per pixel, and pinning stops the array from
			// moving while the Bitmap holds its address. The ints are read as premultiplied ARGB,
			// which equals Color.ToArgb only for fully opaque colours.
			_bitmap = new Bitmap( width, height, width * 4, PixelFormat.Format32bppPArgb, BitsHandle.AddrOfPinnedObject() );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void SetPixel( int x, int y, Color color )
		{
			SetPixel( x, y, color.ToArgb() );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void SetPixel( int x, int y, int color )
		{
			_bits[ x + y * Width ] = color;
		}

		public void SetPixelWithBoundaryCheck( int x, int y, int color )
		{
			if ( x >= 0 && y >= 0 && x < Width && y < Height )
			{
				_bits[ x + y * Width ] = color;
			}
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public int GetPixelInt( int x, int y )
		{
			return _bits[ x + y * Width ];
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public Color GetPixelColor( int x, int y )
		{
			return Color.FromArgb( _bits[ x + y * Width ] );
		}

		public void FillRectangle( int x1, int y1, int x2, int y2, int color )
		{
			int width = Width;
			int height = Height;
			// Corners are inclusive and may come in any order. After sorting, a rectangle lying
			// wholly off one side is skipped and the rest is clamped: (-5, 2, 3, 4) on a 10x10
			// bitmap fills x 0..3 and y 2..4, which is 12 pixels.
			if ( y1 > y2 )
			{
				int temp = y1;
				y1 = y2;
				y2 = temp;
			}
			if ( x1 > x2 )
			{
				int temp = x1;
				x1 = x2;
				x2 = temp;
			}
			if ( x1 < 0 && x2 < 0 || y1 < 0 && y2 < 0 || x1 >= width && x2 >= width || y1 >= height && y2 >= height )
			{
				return;
			}
			if ( x1 < 0 )
			{
				x1 = 0;
			}
			if ( y1 < 0 )
			{
				y1 = 0;
			}
			if ( x2 < 0 )
			{
				x2 = 0;
			}
			if ( y2 < 0 )
			{
				y2 = 0;
			}
			if ( x1 >= width )
			{
				x1 = width - 1;
			}
			if ( y1 >= height )
			{
				y1 = height - 1;
			}
			if ( x2 >= width )
			{
				x2 = width - 1;
			}
			if ( y2 >= height )
			{
				y2 = height - 1;
			}
			for ( int y = y1; y <= y2; y++ )
			{
				int rowIndex = y * width;
				for ( int x = x1; x <= x2; x++ )
				{
					_bits[ x + rowIndex ] = color;
				}
			}
		}

		public void DrawRectangle( int x1, int y1, int x2, int y2, int color )
		{
			int width = Width;
			int height = Height;
			// This test is symmetric within each pair, so it can run before the corners are
			// sorted.
			if ( x1 < 0 && x2 < 0 || y1 < 0 && y2 < 0 || x1 >= width && x2 >= width || y1 >= height && y2 >= height )
			{
				return;
			}
			if ( y1 > y2 )
			{
				int temp = y1;
				y1 = y2;
				y2 = temp;
			}
			if ( x1 > x2 )
			{
				int temp = x1;
				x1 = x2;
				x2 = temp;
			}
			// The edges go through DrawLine, which clips pixel by pixel, so a partly visible
			// outline keeps its visible parts.
			DrawLine( x1, y1, x2, y1, color );
			DrawLine( x1, y1, x1, y2, color );
			DrawLine( x2, y1, x2, y2, color );
			DrawLine( x1, y2, x2, y2, color );
		}

		public void DrawLine( int x1, int y1, int x2, int y2, int color )
		{
			if ( x1 == x2 && y1 == y2 )
			{
				// A single-point line goes through SetPixelWithBoundaryCheck, which skips pixels outside the bitmap.
				SetPixelWithBoundaryCheck( x1, y1, color );
				return;
			}
			int width = Width;
			int height = Height;
			// i and j become absolute deltas, and i1 and i2 become their step signs.
			int i = x2 - x1;
			int j = y2 - y1;
			int i1 = 0;
			if ( i < 0 )
			{
				i = -i;
				i1 = -1;
			}
			else if ( i > 0 )
			{
				i1 = 1;
			}
			int i2 = 0;
			if ( j < 0 )
			{
				j = -j;
				i2 = -1;
			}
			else if ( j > 0 )
			{
				i2 = 1;
			}
			int inc1, inc2, inc3, inc4, longest, shortest;
			// The larger delta sets the major axis, which moves every step (inc1, inc2), while
			// inc3 and inc4 step both axes. When the deltas are equal, y is major and num goes
			// negative on every step, which gives a pure diagonal.
			if ( i > j )
			{
				inc1 = i1; inc2 = 0;
				inc3 = i1; inc4 = i2;
				longest = i; shortest = j;
			}
			else
			{
				inc1 = 0; inc2 = i2;
				inc3 = i1; inc4 = i2;
				longest = j; shortest = i;
			}
			int x = x1;
			int y = y1;
			// Tracing (0,0) to (4,2): longest 4, shortest 2, and num starts at 2. It then runs 0,
			// -2→2, 0, -2→2, giving the pixels (0,0), (1,0), (2,1), (3,1), (4,2), both ends
			// included.
			int num = longest >> 1;
			if ( y < height && y >= 0 && x < width && x >= 0 )
			{
				_bits[ y * width + x ] = color;
			}
			for ( int i3 = 0; i3 < longest; i3++ )
			{
				num -= shortest;
				if ( num < 0 )
				{
					num += longest;
					x += inc3;
					y += inc4;
				}
				else
				{
					x += inc1;
					y += inc2;
				}
				if ( y < height && y >= 0 && x < width && x >= 0 )
				{
					_bits[ y * width + x ] = color;
				}
			}
		}

		/// <summary>
		/// Walks like DrawLine, but takes each pixel's colour from xColors at its x, so xColors
		/// needs at least Width entries. A single point needs no special case, because longest is
		/// 0.
		/// </summary>
		public void DrawLine_XColors( int x1, int y1, int x2, int y2, int[] xColors )
		{
			int width = Width;
			int height = Height;
			int i = x2 - x1;
			int j = y2 - y1;
			int i1 = 0;
			if ( i < 0 )
			{
				i = -i;
				i1 = -1;
			}
			else if ( i > 0 )
			{
				i1 = 1;
			}
			int i2 = 0;
			if ( j < 0 )
			{
				j = -j;
				i2 = -1;
			}
			else if ( j > 0 )
			{
				i2 = 1;
			}
			int inc1, inc2, inc3, inc4, longest, shortest;
			if ( i > j )
			{
				inc1 = i1; inc2 = 0;
				inc3 = i1; inc4 = i2;
				longest = i; shortest = j;
			}
			else
			{
				inc1 = 0; inc2 = i2;
				inc3 = i1; inc4 = i2;
				longest = j; shortest = i;
			}
			int x = x1;
			int y = y1;
			int num = longest >> 1;
			if ( y < height && y >= 0 && x < width && x >= 0 )
			{
				_bits[ y * width + x ] = xColors[ x ];
			}
			for ( int i3 = 0; i3 < longest; i3++ )
			{
				num -= shortest;
				if ( num < 0 )
				{
					num += longest;
					x += inc3;
					y += inc4;
				}
				else
				{
					x += inc1;
					y += inc2;
				}
				if ( y < height && y >= 0 && x < width && x >= 0 )
				{
					_bits[ y * width + x ] = xColors[ x ];
				}
			}
		}

		/// <summary>
		/// Midpoint ellipse fill with horizontal radius xr and vertical radius yr. Each point (i,
		/// j) fills rows yc ± j from xc - i to xc + i, and radii below 1 draw nothing.
		/// </summary>
		public void FillEllipseCentered( int xc, int yc, int xr, int yr, int color )
		{
			int width = Width;
			int height = Height;
			if ( xr < 1 || yr < 1 )
			{
				return;
			}
			int rowIndex;
			int y1, y2, x1, x2;
			int i = xr;
			int j = 0;
			// twoa2 holds 2·xr² and twob2 holds 2·yr². The remaining terms are running error
			// values, so both loops need only additions.
			int twoa2 = xr * xr << 1;
			int twob2 = yr * yr << 1;
			int twoaSquareMinusbSquare = yr * yr * ( 1 - ( xr << 1 ) );
			int aSquare = xr * xr;
			int sum = 0;
			int temp1 = twob2 * xr;
			int temp2 = 0;
			// Starts at (xr, 0), moves one row per pass and narrows i when the error turns
			// positive. The loop ends once 2·yr²·i drops below 2·xr²·j, where the slope passes -1.
			while ( temp1 >= temp2 )
			{
				y1 = yc + j;
				y2 = yc - j;
				if ( y1 < 0 )
				{
					y1 = 0;
				}
				if ( y1 >= height )
				{
					y1 = height - 1;
				}
				if ( y2 < 0 )
				{
					y2 = 0;
				}
				if ( y2 >= height )
				{
					y2 = height - 1;
				}
				rowIndex = y1 * width;
				int rowIndex2 = y2 * width;
				x2 = xc + i;
				x1 = xc - i;
				if ( x2 < 0 )
				{
					x2 = 0;
				}
				if ( x2 >= width )
				{
					x2 = width - 1;
				}
				if ( x1 < 0 )
				{
					x1 = 0;
				}
				if ( x1 >= width )
				{
					x1 = width - 1;
				}
				for ( int x = x1; x <= x2; x++ )
				{
					_bits[ x + rowIndex ] = color;
					_bits[ x + rowIndex2 ] = color;
				}
				j++;
				temp2 += twoa2;
				sum += aSquare;
				aSquare += twoa2;
				if ( twoaSquareMinusbSquare + ( sum << 1 ) > 0 )
				{
					i--;
					temp1 -= twob2;
					sum += twoaSquareMinusbSquare;
					twoaSquareMinusbSquare += twob2;
				}
			}
			// The second region starts at the top (0, yr) and widens i on every pass, moving j
			// inward on a positive error. Each wider span overwrites the previous one on the same
			// row.
			i = 0;
			j = yr;
			y1 = yc + j;
			y2 = yc - j;
			if ( y1 < 0 )
			{
				y1 = 0;
			}
			if ( y1 >= height )
			{
				y1 = height - 1;
			}
			if ( y2 < 0 )
			{
				y2 = 0;
			}
			if ( y2 >= height )
			{
				y2 = height - 1;
			}
			rowIndex = y1 * width;
			int rowIndex3 = y2 * width;
			twoaSquareMinusbSquare = yr * yr;
			aSquare = xr * xr * ( 1 - ( yr << 1 ) );
			sum = 0;
			temp1 = twob2 * 0;
			temp2 = twoa2 * yr;
			while ( temp2 >= temp1 )
			{
				x2 = xc + i;
				x1 = xc - i;
				if ( x2 < 0 )
				{
					x2 = 0;
				}
				if ( x2 >= width )
				{
					x2 = width - 1;
				}
				if ( x1 < 0 )
				{
					x1 = 0;
				}
				if ( x1 >= width )
				{
					x1 = width - 1;
				}
				for ( int x = x1; x <= x2; x++ )
				{
					_bits[ x + rowIndex ] = color;
					_bits[ x + rowIndex3 ] = color;
				}
				i++;
				temp1 += twob2;
				sum += twoaSquareMinusbSquare;
				twoaSquareMinusbSquare += twob2;
				if ( aSquare + ( sum << 1 ) > 0 )
				{
					j--;
					y1 = yc + j;
					y2 = yc - j;
					if ( y1 < 0 )
					{
						y1 = 0;
					}
					if ( y1 >= height )
					{
						y1 = height - 1;
					}
					if ( y2 < 0 )
					{
						y2 = 0;
					}
					if ( y2 >= height )
					{
						y2 = height - 1;
					}
					rowIndex = y1 * width;
					rowIndex3 = y2 * width;
					temp2 -= twoa2;
					sum += aSquare;
					aSquare += twoa2;
				}
			}
		}

		public BitmapSource ToBitmapSource()
		{
			return GetBitmapSourceFromBitmap( _bitmap );
		}

		public static BitmapSource GetBitmapSourceFromBitmap( Bitmap bitmap )
		{
			BitmapSource bitmapSource;
			// GetHbitmap makes a GDI object that the caller must delete. The finally deletes it
			// even if the conversion throws, and ignores any failure from DeleteObject.
			IntPtr hBitmap = bitmap.GetHbitmap();
			try
			{
				bitmapSource = Imaging.CreateBitmapSourceFromHBitmap( hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
			}
			finally
			{
				try
				{
					DeleteObject( hBitmap );
				}
				catch
				{
				}
			}
			return bitmapSource;
		}

		[DllImport( "gdi32.dll" )]
		protected static extern bool DeleteObject( IntPtr hObject );

		/// <summary>
		/// The Bitmap is disposed before the pin is freed, because the Bitmap points into the
		/// array. The flag stops a second call from freeing the handle twice.
		/// </summary>
		public void Dispose()
		{
			if ( _disposed )
			{
				return;
			}
			_disposed = true;
			_bitmap.Dispose();
			BitsHandle.Free();
		}
	}
}
