/*
 * Converts data coordinates into pixel positions inside a bitmap. The range-based constructor
 * derives pixels-per-unit scales from the bitmap size and range lengths, and sets IsValid to show
 * whether those scales are usable. GetPoint measures X rightward from MinX and Y downward from
 * MaxY, because pixel rows grow downward while data values grow upward.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace AGATHA_ResultViews.Common
{
    public struct BitmapCoordinate
    {
        public BitmapCoordinate(double minY, double maxY, double minX, double maxX, double xScale, double yScale)
            : this()
        {
            this.MinY = minY;
            this.MaxY = maxY;
            this.MinX = minX;
            this.MaxX = maxX;
            this.ScaleX = xScale;
            this.ScaleY = yScale;
        }

        public BitmapCoordinate(GraphRange rangeX, GraphRange rangeY, System.Windows.Size bitmapSize)
            : this()
        {
            MinX = rangeX.Min;
            MaxX = rangeX.Max;
            MinY = rangeY.Min;
            MaxY = rangeY.Max;

            ScaleX = 0;
            ScaleY = 0;
            // The width and height are truncated to int before the check, so a bitmap 0.5 pixels
            // wide counts as invalid. An empty or zero-length range on either axis also makes it
            // invalid, and in every invalid case both scales stay 0.
            IsValid = !(bitmapSize.IsEmpty) && (int)bitmapSize.Width > 0 && (int)bitmapSize.Height > 0 &&
                        !(rangeX.IsEmpty || rangeX.IsZeroLength) &&
                        !(rangeY.IsEmpty || rangeY.IsZeroLength);
            if (!IsValid)
            {
                return;
            }

            // For example, a width of 200 over an X range of 10..60 (length 50) gives ScaleX 4, so
            // the value 35 maps to pixel (35-10)*4 = 100.
            ScaleX = bitmapSize.Width / rangeX.Length;
            ScaleY = bitmapSize.Height / rangeY.Length;
            IsValid = IsValid && Math.Abs(ScaleX) >= double.Epsilon && Math.Abs(ScaleY) >= double.Epsilon;
        }
        public bool IsValid { get; }
        private double MinY { get; }
        private double MaxY { get; }
        private double MinX { get; }
        private double MaxX { get; }

        private double ScaleX { get; }

        private double ScaleY { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point GetPoint(float currentX, float currentY)
        {
            var pixelDataX = (currentX - MinX) * ScaleX;
            // Y is measured from MaxY, so currentY equal to MaxY lands on row 0 and currentY equal
            // to MinY lands on the bitmap height.
            var pixelDataY = (MaxY - currentY) * ScaleY;

            return new Point((int)Math.Round(pixelDataX), (int)Math.Round(pixelDataY));
        }
    }
}
