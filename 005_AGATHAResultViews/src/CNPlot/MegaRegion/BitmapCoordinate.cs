/*
 * Maps data-space values to whole-pixel positions in a bitmap. The range-and-size constructor
 * derives one scale factor per axis and sets IsValid to false when either range or the size is
 * empty or has zero length. GetPoint offsets X from MinX, and measures Y down from MaxY, so larger
 * Y values land nearer row 0.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    public struct BitmapCoordinate
    {
        /// <summary>
        /// The scale factors are taken as given. IsValid is not assigned here, so it keeps the
        /// false default from this().
        /// </summary>
        public BitmapCoordinate(double minY, double maxY, double minX, double maxX, double xScale, double yScale)
            : this()
        {
            MinY = minY;
            MaxY = maxY;
            MinX = minX;
            MaxX = maxX;
            ScaleX = xScale;
            ScaleY = yScale;
        }

        public BitmapCoordinate(GraphRange rangeX, GraphRange rangeY, System.Windows.Size bitmapSize)
            : this()
        {
            MinX = rangeX.Min;
            MaxX = rangeX.Max;
            MinY = rangeY.Min;
            MaxY = rangeY.Max;
            ScaleX = 0.0;
            ScaleY = 0.0;

            // Width and height are truncated to int before the check, so a size below one pixel
            // counts as invalid.
            IsValid = !bitmapSize.IsEmpty && (int)bitmapSize.Width > 0 &&
                      (int)bitmapSize.Height > 0 && !rangeX.IsEmpty && !rangeX.IsZeroLength &&
                      !rangeY.IsEmpty && !rangeY.IsZeroLength;

            if (!IsValid)
            {
                return;
            }

            // Pixels per data unit. For example, a width of 500 over a range length of 10 gives
            // ScaleX 50.
            ScaleX = bitmapSize.Width / rangeX.Length;
            ScaleY = bitmapSize.Height / rangeY.Length;

            // This check repeats after the division because a very long range can still give a
            // scale too small to use.
            IsValid = IsValid && (!(Math.Abs(ScaleX) < double.Epsilon) &&
                                  !(Math.Abs(ScaleY) < double.Epsilon));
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
            var x = (currentX - MinX) * ScaleX;
            // Y is flipped against MaxY. With MaxY 10, ScaleY 20 and currentY 7, y is 60. With
            // MinX 0, ScaleX 50 and currentX 2.3, x rounds to 115.
            var y = (MaxY - currentY) * ScaleY;
            return new Point((int)Math.Round(x), (int)Math.Round(y));
        }
    }
}
