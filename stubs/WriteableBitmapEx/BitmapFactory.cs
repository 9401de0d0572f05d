// Stands in for BitmapFactory of the WriteableBitmapEx library, which is not served: it makes the
// WPF bitmaps that AGATHA's graphs draw into.
namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A blank (transparent) 96 dpi Pbgra32 bitmap of the given size in pixels.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }
}
