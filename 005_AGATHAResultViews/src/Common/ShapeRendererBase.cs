/*
 * Declares one drawing method per flat shape, plus image and selection drawing, and routes a
 * GraphShape value to the matching method through DrawShape. Subclasses supply the actual drawing.
 * The 3D shapes are not drawn as geometry but as images, loaded once into a shared static table
 * from the application's resources and keyed by shape. Any unrecognised shape falls back to a
 * rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.ShapeManager;
using Color = System.Windows.Media.Color;

namespace AGATHA_ResultViews.Common
{
    public abstract class ShapeRendererBase : IShapeRenderer
    {
        /// <summary>
        /// Built once when the type is first used and shared by every renderer. It holds exactly
        /// the five shapes that DrawShape sends to DrawImage, so the indexer there always finds its
        /// key.
        /// </summary>
        public static readonly Dictionary<GraphShape, BitmapImage> Images3D = new Dictionary<GraphShape, BitmapImage>
        {
            { GraphShape.Box, LoadBitmapFromResource("box.png") },
            { GraphShape.Sphere, LoadBitmapFromResource("sphere.png") },
            { GraphShape.Pyramid, LoadBitmapFromResource("pyramid.png") },
            { GraphShape.Arrow, LoadBitmapFromResource("arrow.png") },
            { GraphShape.Pipe, LoadBitmapFromResource("pipe.png") }
        };

        public abstract void DrawHourGlass(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawMShape(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawRectangle(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawCircle(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawTriangle(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawUpsideDownTriangle(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawDiamond(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawX(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawHeart(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawPlusSign(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawPentagon(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawHexagon(Rectangle bounds, Color color, Color? borderColor);
        public abstract void DrawImage(Rectangle bounds, BitmapImage image);

        public abstract void DrawSelection(Point pt);

        /// <summary>
        /// Flat shapes all receive the same bounds, fill and optional border. The 3D shapes ignore
        /// both colors and pass only their image.
        /// </summary>
        public void DrawShape(Rectangle bounds, Color color, Color? borderColor, GraphShape shape)
        {
            switch (shape)
            {
                case GraphShape.Rect:
                    DrawRectangle(bounds, color, borderColor);
                    break;
                case GraphShape.Circle:
                    DrawCircle(bounds, color, borderColor);
                    break;
                case GraphShape.Triangle:
                    DrawTriangle(bounds, color, borderColor);
                    break;
                case GraphShape.UpsideDown_Triangle:
                    DrawUpsideDownTriangle(bounds, color, borderColor);
                    break;
                case GraphShape.Diamond:
                    DrawDiamond(bounds, color, borderColor);
                    break;
                case GraphShape.XMark:
                    DrawX(bounds, color, borderColor);
                    break;
                case GraphShape.Pentagon:
                    DrawPentagon(bounds, color, borderColor);
                    break;
                case GraphShape.Hexagon:
                    DrawHexagon(bounds, color, borderColor);
                    break;
                case GraphShape.Heart:
                    DrawHeart(bounds, color, borderColor);
                    break;
                case GraphShape.PlusSign:
                    DrawPlusSign(bounds, color, borderColor);
                    break;
                case GraphShape.MShape:
                    DrawMShape(bounds, color, borderColor);
                    break;
                case GraphShape.HourGlass:
                    DrawHourGlass(bounds, color, borderColor);
                    break;
                case GraphShape.Box:
                case GraphShape.Sphere:
                case GraphShape.Pipe:
                case GraphShape.Pyramid:
                case GraphShape.Arrow:
                    DrawImage(bounds, Images3D[shape]);
                    break;
                // Any other GraphShape value draws as a rectangle instead of throwing.
                default:
                    DrawRectangle(bounds, color, borderColor);
                    break;
            }
        }

        private static BitmapImage LoadBitmapFromResource(string pathInApplication)
        {
            // Builds a pack URI into this assembly's PcaGraph/Images folder, so each name must
            // match an image compiled there as a resource.
            BitmapImage img = new BitmapImage(new Uri("pack://application:,,,/AGATHA_ResultViews;component/PcaGraph/Images/" + pathInApplication, UriKind.RelativeOrAbsolute));
            return img;
        }
    }
}
