using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    /// <summary>
    /// Saves or copies a picture of a visual element, rendered at the given dpi (96 when null) and
    /// size (the element's own when null), on a white background.
    /// </summary>
    public static class SaveImageHelper
    {
        /// <summary>
        /// fileName is the name offered; the user picks the file (PNG). Failures are shown through
        /// the dialog service.
        /// </summary>
        public static void SaveImage(FrameworkElement visual, string fileName, double? width, double? height, IDialogService dialogService)
        {
            if (visual == null || dialogService == null)
            {
                return;
            }

            if (!dialogService.ShowSaveFileDialog(string.IsNullOrEmpty(fileName) ? "Save Image" : fileName, ".png", out var path))
            {
                return;
            }

            try
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Render(visual, 96, width, height)));
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                dialogService.ShowException(ex);
            }
        }

        public static void CopyImageToClipboard(FrameworkElement visual, double? dpi, double? width, double? height)
        {
            if (visual == null)
            {
                return;
            }

            Clipboard.SetImage(Render(visual, dpi ?? 96, width, height));
        }

        private static BitmapSource Render(FrameworkElement visual, double dpi, double? width, double? height)
        {
            var w = width ?? visual.ActualWidth;
            var h = height ?? visual.ActualHeight;
            var scale = dpi / 96d;
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(w * scale)), Math.Max(1, (int)Math.Ceiling(h * scale)), dpi, dpi, PixelFormats.Pbgra32);
            var drawing = new DrawingVisual();
            using (var context = drawing.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
                context.DrawRectangle(new VisualBrush(visual), null, new Rect(0, 0, visual.ActualWidth, visual.ActualHeight));
            }

            bitmap.Render(drawing);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
