// Stand-in for WriteableBitmapEx (the WriteableBitmap drawing extensions, which no registry here
// serves): the drawing calls that the result viewer makes, rasterising
// lines, polygons, rectangles, triangles, ellipses and Bezier curves into the bitmap's
// premultiplied 32-bit back buffer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// The premultiplied ARGB value of a colour, as the back buffer stores it.
        /// </summary>
        public static int ConvertColor(Color color)
        {
            int a = color.A;
            if (a == 0) return 0;
            // The channels are scaled by A / 255 here, while WriteableBitmapEx multiplies by A + 1
            // and shifts right by 8, so a channel can come out one lower: R = 254 at A = 127 gives
            // 126 here (32258 / 255) and 127 there (32512 >> 8).
            int r = color.R * a / 255, g = color.G * a / 255, b = color.B * a / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static void Clear(this WriteableBitmap bmp) => Clear(bmp, 0);

        public static void Clear(this WriteableBitmap bmp, Color color) => Clear(bmp, ConvertColor(color));

        private static void Clear(WriteableBitmap bmp, int color)
        {
            Draw(bmp, p =>
            {
                for (int y = 0; y < p.Height; y++)
                    for (int x = 0; x < p.Width; x++)
                        p.Set(x, y, color);
            });
        }

        /// <summary>
        /// Pixels outside the bitmap are silently dropped here, while WriteableBitmapEx's SetPixel
        /// indexes the buffer without a bounds check.
        /// </summary>
        public static void SetPixel(this WriteableBitmap bmp, int x, int y, Color color) => Draw(bmp, p => p.Set(x, y, ConvertColor(color)));

        public static void SetPixel(this WriteableBitmap bmp, int x, int y, int color) => Draw(bmp, p => p.Set(x, y, color));

        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color) => DrawLine(bmp, x1, y1, x2, y2, ConvertColor(color));

        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color) => Draw(bmp, p => p.Line(x1, y1, x2, y2, color));

        /// <summary>
        /// points holds x, y pairs; consecutive points are joined.
        /// </summary>
        public static void DrawPolyline(this WriteableBitmap bmp, int[] points, Color color) => DrawPolyline(bmp, points, ConvertColor(color));

        public static void DrawPolyline(this WriteableBitmap bmp, int[] points, int color) => Draw(bmp, p => p.Polyline(points, color));

        /// <summary>
        /// Fills the polygon of the x, y pairs by the even-odd rule.
        /// </summary>
        public static void FillPolygon(this WriteableBitmap bmp, int[] points, Color color) => FillPolygon(bmp, points, ConvertColor(color));

        public static void FillPolygon(this WriteableBitmap bmp, int[] points, int color) => Draw(bmp, p => p.FillPolygon(points, color));

        public static void DrawRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color) => DrawRectangle(bmp, x1, y1, x2, y2, ConvertColor(color));

        public static void DrawRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color) =>
            Draw(bmp, p => p.Polyline(new[] { x1, y1, x2, y1, x2, y2, x1, y2, x1, y1 }, color));

        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color) => FillRectangle(bmp, x1, y1, x2, y2, ConvertColor(color));

        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
        {
            Draw(bmp, p =>
            {
                for (int y = Math.Min(y1, y2); y < Math.Max(y1, y2); y++)
                    for (int x = Math.Min(x1, x2); x < Math.Max(x1, x2); x++)
                        p.Set(x, y, color);
            });
        }

        public static void DrawTriangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int x3, int y3, Color color) =>
            DrawPolyline(bmp, new[] { x1, y1, x2, y2, x3, y3, x1, y1 }, color);

        public static void FillTriangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int x3, int y3, Color color) =>
            FillPolygon(bmp, new[] { x1, y1, x2, y2, x3, y3, x1, y1 }, color);

        /// <summary>
        /// The ellipse inscribed in the rectangle from (x1, y1) to (x2, y2).
        /// </summary>
        public static void DrawEllipse(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color) =>
            DrawEllipseCentered(bmp, (x1 + x2) / 2, (y1 + y2) / 2, Math.Abs(x2 - x1) / 2, Math.Abs(y2 - y1) / 2, color);

        public static void FillEllipse(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color) =>
            FillEllipseCentered(bmp, (x1 + x2) / 2, (y1 + y2) / 2, Math.Abs(x2 - x1) / 2, Math.Abs(y2 - y1) / 2, ConvertColor(color));

        public static void DrawEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color) =>
            DrawEllipseCentered(bmp, xc, yc, xr, yr, ConvertColor(color));

        /// <summary>
        /// The outline is drawn as a closed polyline of max(8, 4 × (xr + yr)) chords (xr = yr = 10
        /// gives 80), not by WriteableBitmapEx's midpoint ellipse plotting, so single edge pixels
        /// can differ.
        /// </summary>
        public static void DrawEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color) =>
            Draw(bmp, p => p.Polyline(EllipsePoints(xc, yc, xr, yr), color));

        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color) =>
            FillEllipseCentered(bmp, xc, yc, xr, yr, ConvertColor(color));

        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
        {
            Draw(bmp, p =>
            {
                for (int dy = -yr; dy <= yr; dy++)
                {
                    double t = yr == 0 ? 0 : (double)dy / yr;
                    int half = (int)Math.Round(xr * Math.Sqrt(Math.Max(0, 1 - t * t)));
                    for (int dx = -half; dx <= half; dx++)
                        p.Set(xc + dx, yc + dy, color);
                }
            });
        }

        /// <summary>
        /// points holds the start point, then for each cubic segment its two control points and
        /// its end point (x, y pairs).
        /// </summary>
        public static void DrawBeziers(this WriteableBitmap bmp, int[] points, Color color) =>
            DrawPolyline(bmp, FlattenBeziers(points), color);

        public static void FillBeziers(this WriteableBitmap bmp, int[] points, Color color) =>
            FillPolygon(bmp, FlattenBeziers(points), color);

        private static int[] EllipsePoints(int xc, int yc, int xr, int yr)
        {
            int steps = Math.Max(8, 4 * (xr + yr));
            var pts = new int[(steps + 1) * 2];
            for (int i = 0; i <= steps; i++)
            {
                double a = 2 * Math.PI * i / steps;
                pts[2 * i] = xc + (int)Math.Round(xr * Math.Cos(a));
                pts[2 * i + 1] = yc + (int)Math.Round(yr * Math.Sin(a));
            }
            return pts;
        }

        private static int[] FlattenBeziers(int[] points)
        {
            var result = new List<int> { points[0], points[1] };
            // Each cubic segment is cut into a fixed 16 chords, while WriteableBitmapEx sizes its
            // step from the bounding box of the segment's points, so large curves come out coarser
            // here.
            const int steps = 16;
            for (int i = 2; i + 5 < points.Length; i += 6)
            {
                double x0 = points[i - 2], y0 = points[i - 1];
                for (int s = 1; s <= steps; s++)
                {
                    double t = (double)s / steps, u = 1 - t;
                    double x = u * u * u * x0 + 3 * u * u * t * points[i] + 3 * u * t * t * points[i + 2] + t * t * t * points[i + 4];
                    double y = u * u * u * y0 + 3 * u * u * t * points[i + 1] + 3 * u * t * t * points[i + 3] + t * t * t * points[i + 5];
                    result.Add((int)Math.Round(x));
                    result.Add((int)Math.Round(y));
                }
            }
            return result.ToArray();
        }

        private static void Draw(WriteableBitmap bmp, Action<Pixels> draw)
        {
            bmp.Lock();
            try
            {
                draw(new Pixels(bmp));
                bmp.AddDirtyRect(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight));
            }
            finally
            {
                bmp.Unlock();
            }
        }

        /// <summary>
        /// The locked back buffer; writes outside the bitmap are dropped.
        /// </summary>
        private sealed class Pixels
        {
            private readonly IntPtr _buffer;
            private readonly int _stride;
            public int Width { get; }
            public int Height { get; }

            public Pixels(WriteableBitmap bmp)
            {
                _buffer = bmp.BackBuffer;
                _stride = bmp.BackBufferStride;
                Width = bmp.PixelWidth;
                Height = bmp.PixelHeight;
            }

            public void Set(int x, int y, int color)
            {
                if (x < 0 || y < 0 || x >= Width || y >= Height) return;
                Marshal.WriteInt32(_buffer, y * _stride + x * 4, color);
            }

            public void Line(int x1, int y1, int x2, int y2, int color)
            {
                int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
                int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
                int err = dx + dy;
                while (true)
                {
                    Set(x1, y1, color);
                    if (x1 == x2 && y1 == y2) break;
                    int e2 = 2 * err;
                    if (e2 >= dy) { err += dy; x1 += sx; }
                    if (e2 <= dx) { err += dx; y1 += sy; }
                }
            }

            public void Polyline(int[] points, int color)
            {
                for (int i = 0; i + 3 < points.Length; i += 2)
                    Line(points[i], points[i + 1], points[i + 2], points[i + 3], color);
            }

            public void FillPolygon(int[] points, int color)
            {
                int n = points.Length / 2;
                if (n < 3) return;
                int minY = int.MaxValue, maxY = int.MinValue;
                for (int i = 0; i < n; i++)
                {
                    minY = Math.Min(minY, points[2 * i + 1]);
                    maxY = Math.Max(maxY, points[2 * i + 1]);
                }
                var crossings = new List<int>();
                for (int y = Math.Max(0, minY); y <= Math.Min(Height - 1, maxY); y++)
                {
                    crossings.Clear();
                    double scan = y + 0.5;
                    for (int i = 0; i < n; i++)
                    {
                        int j = (i + 1) % n;
                        double xi = points[2 * i], yi = points[2 * i + 1], xj = points[2 * j], yj = points[2 * j + 1];
                        if ((yi <= scan && yj > scan) || (yj <= scan && yi > scan))
                            crossings.Add((int)Math.Round(xi + (scan - yi) * (xj - xi) / (yj - yi)));
                    }
                    crossings.Sort();
                    for (int k = 0; k + 1 < crossings.Count; k += 2)
                        for (int x = crossings[k]; x <= crossings[k + 1]; x++)
                            Set(x, y, color);
                }
            }
        }
    }
}
