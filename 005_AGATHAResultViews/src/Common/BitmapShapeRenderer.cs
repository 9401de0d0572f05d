/*
 * Draws marker shapes straight into a WriteableBitmap by turning a bounding rectangle into pixel
 * coordinates and passing them to the bitmap's fill and outline extension methods. Each shape
 * method follows the same pattern. It builds a flat array of x,y pairs (or corner coordinates),
 * fills it with the main color, then draws an outline only when a border color is given. Polygon
 * arrays repeat their first vertex at the end so the outline closes. All drawing lands in the one
 * bitmap given to the constructor, and GetBitmap hands that bitmap back.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using AGATHA_ResultViews.Common;

namespace AGATHA_ResultViews.Common
{
    public class BitmapShapeRenderer : ShapeRendererBase
    {
        private readonly WriteableBitmap _bitmap;

        public BitmapShapeRenderer(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawHourGlass(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // The corners are visited as top-left, top-right, bottom-left, bottom-right. That
            // makes the two middle edges cross, so the polygon becomes two triangles meeting point
            // to point: one hangs from the top edge and one stands on the bottom edge. For bounds
            // (0,0,10,10) the edges cross at (5,5).
            int[] points = new[]
            {
                bounds.X, bounds.Y,                // Top-left corner
                bounds.Right, bounds.Y,            // Top-right corner
                bounds.X, bounds.Bottom, // Bottom-left corner
                bounds.Right, bounds.Bottom, // Bottom-right corner
                bounds.X, bounds.Y// Back to start to close the shape
            };

            // Fill the hourglass shape with the given color
            _bitmap.FillPolygon(points, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(points, borderColor.Value);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawMShape(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int totalPoints = 6 + 1;
            // The path starts at the top-left, dips to the center of the bounds and rises to the
            // top-right. It then runs down and around the bottom, giving a block with a V cut into
            // its top; for bounds (0,0,10,10) the dip is at (5,5). The last two pairs both sit on
            // the top-left corner.
            int[] points = new int[totalPoints * 2]
            {
                bounds.X, bounds.Y,                       // Top Left
                bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2,  // Central peak
                bounds.Right, bounds.Y,                  // Top Right
                bounds.Right, bounds.Bottom,             // Bottom Right
                bounds.X, bounds.Bottom,                 // Bottom Left
                bounds.X, bounds.Top,                    // Back to start to close the shape
                bounds.X, bounds.Y                       // Back to start to close the shape
            };

            _bitmap.FillPolygon(points, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(points, borderColor.Value);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawRectangle(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // Shrinks the area by one pixel on every side. For X=10, Y=10, Width=20, Height=20
            // this gives Left/Top 11 and Right/Bottom 29 instead of 10 and 30. The fill and
            // outline take corner coordinates, not a width and height.
            System.Drawing.Rectangle bound2 = new System.Drawing.Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            _bitmap.FillRectangle(bound2.Left, bound2.Top, bound2.Right, bound2.Bottom, color);
            if (borderColor.HasValue)
                _bitmap.DrawRectangle(bound2.Left, bound2.Top, bound2.Right, bound2.Bottom, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawCircle(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // The ellipse is fitted to the corners of the bounds, so it touches all four sides and
            // is a circle only when the bounds are square.
            _bitmap.FillEllipse(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, color);
            if (borderColor.HasValue)
                _bitmap.DrawEllipse(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawTriangle(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // The apex sits at the horizontal center one pixel above Top, and the base one pixel
            // above Bottom. For bounds (0,0,10,10) this gives apex (5,-1) and a base from (0,9) to
            // (10,9).
            _bitmap.FillTriangle(bounds.X + bounds.Width / 2, bounds.Top - 1, bounds.X, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1, color);
            if (borderColor.HasValue)
                _bitmap.DrawTriangle(bounds.X + bounds.Width / 2, bounds.Top - 1, bounds.X, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1, borderColor.Value);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawUpsideDownTriangle(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // This mirrors DrawTriangle and shifts the shape down one row. For bounds (0,0,10,10)
            // the apex is (5,11) and the base runs from (0,1) to (10,1).
            _bitmap.FillTriangle(bounds.X + bounds.Width / 2, bounds.Bottom + 1, bounds.X, bounds.Top + 1, bounds.Right, bounds.Top + 1, color);
            if (borderColor.HasValue)
                _bitmap.DrawTriangle(bounds.X + bounds.Width / 2, bounds.Bottom + 1, bounds.X, bounds.Top + 1, bounds.Right, bounds.Top + 1, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawDiamond(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int points = 4 + 1;
            // The vertices are the midpoints of the left, top, right and bottom edges, in that
            // order. For bounds (0,0,10,10) they are (0,5), (5,0), (10,5), (5,10). Integer
            // division puts odd-sized midpoints on the lower pixel.
            int[] pts = new int[points * 2] {
                bounds.X, bounds.Top + bounds.Height / 2,
                bounds.X + bounds.Width / 2, bounds.Top,
                bounds.Right, bounds.Top + bounds.Height / 2,
                bounds.X + bounds.Width / 2, bounds.Bottom,
                bounds.X, bounds.Top + bounds.Height / 2 // Back to start to close the shape
                           };

            _bitmap.FillPolygon(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawX(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            // The halves stay float so the center is exact until each coordinate is cast to int,
            // which truncates. With X 0 and Width 9, halfWidth is 4.5, so the point two pixels
            // left of center lands on x 2.
            float halfWidth = bounds.Width / 2f;
            float halfHeight = bounds.Height / 2f;

            // Outlines an X as one closed polygon. Each arm ends in a two-pixel cut at a corner of
            // the bounds, and the arms meet around notches two pixels from the center on each
            // side.
            int[] pts = new int[15 * 2] {
        bounds.Left, bounds.Top + 2,
        (int)(bounds.X + halfWidth - 2), (int)(bounds.Y + halfHeight),
        (int)(bounds.X + halfWidth - 2), (int)(bounds.Y + halfHeight),
        bounds.Left, bounds.Bottom - 2,
        bounds.Left + 2, bounds.Bottom,
        (int)(bounds.X + halfWidth), (int)(bounds.Y + halfHeight + 2), // Center bottom
        bounds.Right - 2, bounds.Bottom,
        bounds.Right, bounds.Bottom - 2,
        (int)(bounds.X + halfWidth + 2), (int)(bounds.Y + halfHeight),
        (int)(bounds.X + halfWidth + 2), (int)(bounds.Y + halfHeight),
        bounds.Right, bounds.Top + 2,
        bounds.Right - 2, bounds.Top,
        (int)(bounds.X + halfWidth), (int)(bounds.Y + halfHeight - 2), // Center top
        bounds.Left + 2, bounds.Top,
        bounds.Left, bounds.Top + 2 // Back to start to close the shape
           };

            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);

            _bitmap.FillPolygon(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawHeart(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int points = 12 + 1;
            // These are Bezier control points, not polygon vertices, so the path bends into curved
            // lobes. It starts and ends at the notch a quarter of the height below Top and reaches
            // Bottom at the center. Some points lie outside the bounds: for (0,0,20,20) the
            // upper-right one has x (int)(10 + 12 + 0.5) = 22, and the second point has y 5 - 6 =
            // -1.
            int[] pts = new int[] {
                bounds.X + bounds.Width / 2, (int)(bounds.Y + bounds.Height * 0.25),
                (int)(bounds.X + bounds.Width / 2 + bounds.Width * 0.1), (int)((int)(bounds.Y + bounds.Height * 0.25) - bounds.Height * 0.3),
                (int)(bounds.X + bounds.Width / 2 + bounds.Width * 0.6 +.5), bounds.Y,
                (int)(bounds.Right - bounds.Width * 0.1), bounds.Y + bounds.Height / 2,
                (int)(bounds.Right - bounds.Width * 0.25+.5), (int)(bounds.Bottom - bounds.Height * 0.25),
                (int)(bounds.Right - bounds.Width * 0.25+.5), (int)(bounds.Bottom - bounds.Height * 0.25),// Repeat to create rounded bottom
                bounds.X + bounds.Width / 2, bounds.Bottom,
                (int)(bounds.X + bounds.Width * 0.25), (int)(bounds.Bottom - bounds.Height * 0.25),
                (int)(bounds.X + bounds.Width * 0.25), (int)(bounds.Bottom - bounds.Height * 0.25),// Repeat to create rounded bottom
                (int)(bounds.Left + bounds.Width * 0.1), bounds.Y + bounds.Height / 2,
                (int)(bounds.X + bounds.Width / 2 - bounds.Width * 0.6), bounds.Y,
                (int)(bounds.X + bounds.Width / 2 - bounds.Width * 0.1), (int)((int)(bounds.Y + bounds.Height * 0.25) - bounds.Height * 0.3),
                bounds.X + bounds.Width / 2, (int)(bounds.Y + bounds.Height * 0.25),
                bounds.X + bounds.Width / 2, (int)(bounds.Y + bounds.Height * 0.25) // Back to start to close the shape
                           };

            _bitmap.FillBeziers(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawBeziers(pts, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawPlusSign(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int points = 12 + 1;
            int[] pts = new int[points * 2];


            int barThickness = bounds.Width / 2;
            int barHeight = bounds.Height / 2;
            int centerX = bounds.X + barThickness;
            int centerY = bounds.Y + barHeight;

            // Walks 12 corners around a cross whose bars are 4 pixels thick, two either side of
            // the center, and repeats the first point as the 13th. Later entries reuse earlier
            // ones so matching corners stay aligned. For bounds (0,0,20,20) the center is (10,10),
            // the vertical bar spans x 8 to 12 and the horizontal bar spans y 8 to 12.
            pts[0] = centerX - 2;
            pts[1] = bounds.Top;
            pts[2] = centerX + 2;
            pts[3] = bounds.Top;
            pts[4] = centerX + 2;
            pts[5] = centerY - 2;
            pts[6] = bounds.Right;
            pts[7] = pts[5];
            pts[8] = bounds.Right;
            pts[9] = centerY + 2;
            pts[10] = pts[4];
            pts[11] = pts[9];
            pts[12] = pts[4];
            pts[13] = bounds.Bottom;
            pts[14] = pts[0];
            pts[15] = bounds.Bottom;
            pts[16] = pts[0];
            pts[17] = pts[9];
            pts[18] = bounds.Left;
            pts[19] = pts[9];
            pts[20] = bounds.Left;
            pts[21] = pts[5];
            pts[22] = pts[0];
            pts[23] = pts[5];
            pts[24] = pts[0];
            pts[25] = pts[1];


            _bitmap.FillPolygon(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawPentagon(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int points = 5 + 1;
            // The apex is at the top center and the side vertices at half the height. The bottom
            // corners are pulled in by a quarter of the width, and + .5 rounds the left one. For
            // bounds (0,0,20,20): (10,0), (20,10), (15,20), (5,20), (0,10).
            int[] pts = new int[points * 2]
            {
                bounds.X + bounds.Width / 2, bounds.Y,
                bounds.Right, (int)(bounds.Y + bounds.Height * .5 ),
                (int)(bounds.Right - bounds.Width * 0.25), bounds.Bottom,
                (int)(bounds.X + bounds.Width * 0.25 + .5), bounds.Bottom,
                bounds.X, (int)(bounds.Y + bounds.Height * .5 ),
                bounds.X + bounds.Width / 2, bounds.Y
            };
            _bitmap.FillPolygon(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawHexagon(System.Drawing.Rectangle bounds, Color color, Color? borderColor)
        {
            const int points = 6 + 1;
            // The offsets here are fixed pixels, not proportions: the corners are inset 3 pixels
            // from each side, and the side points sit 5 pixels below Top. So the shape is
            // symmetric top to bottom only when the height is 10.
            int[] pts = new int[points * 2] {
                bounds.Left + 3, bounds.Top,
                bounds.Left, bounds.Top + 5,
                bounds.Left + 3, bounds.Bottom,
                bounds.Right - 3, bounds.Bottom,
                bounds.Right, bounds.Top + 5,
                bounds.Right - 3, bounds.Top,
                bounds.Left + 3, bounds.Top // Back to start to close the shape
                           };
            _bitmap.FillPolygon(pts, color);
            if (borderColor.HasValue)
                _bitmap.DrawPolyline(pts, borderColor.Value);
        }

        public override void DrawSelection(System.Drawing.Point pt)
        {
            // Draws four ellipse outlines of sizes 8 and 9 around the point so they overlap into a
            // thicker ring. The magenta color is fixed.
            Color color = Colors.Magenta;

            _bitmap.DrawEllipseCentered(pt.X, pt.Y, 8, 8, color);
            _bitmap.DrawEllipseCentered(pt.X, pt.Y, 8, 9, color);
            _bitmap.DrawEllipseCentered(pt.X, pt.Y, 9, 8, color);
            _bitmap.DrawEllipseCentered(pt.X, pt.Y, 9, 9, color);
        }

        /// <summary>
        /// Returns the same bitmap the renderer draws into.
        /// </summary>
        public WriteableBitmap GetBitmap() => _bitmap;

        public override void DrawImage(System.Drawing.Rectangle bounds, BitmapImage image)
        {
            WriteableBitmap bitmap = new WriteableBitmap(image);
        }

    }
}
