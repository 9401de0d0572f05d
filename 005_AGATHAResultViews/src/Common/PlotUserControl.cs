using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAccess.Services;

namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// Base of the plot views that offer "Save PNG": it asks for a file name and writes the plot
    /// area, at its full scrolled size, as a PNG image.
    /// </summary>
    public class PlotUserControl : UserControl
    {
        private readonly IDialogService _dialogService;

        public PlotUserControl(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        /// <summary>
        /// Renders the content of <paramref name="scrollViewer"/> at its full extent (or
        /// <paramref name="visualControl"/> when there is nothing to scroll) and saves it to the PNG
        /// file the user picks. Failures are shown through the dialog service.
        /// </summary>
        protected void SavePngImage(FrameworkElement visualControl, ScrollViewer scrollViewer)
        {
            if (_dialogService == null || !_dialogService.ShowSaveFileDialog("Save PNG", ".png", out string fileName))
                return;

            try
            {
                var target = scrollViewer?.Content as FrameworkElement ?? visualControl;
                double width = Math.Max(target.ActualWidth, visualControl.ActualWidth);
                double height = Math.Max(target.ActualHeight, visualControl.ActualHeight);

                var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                    context.DrawRectangle(new VisualBrush(target), null, new Rect(0, 0, target.ActualWidth, target.ActualHeight));
                }
                bitmap.Render(visual);

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                _dialogService.ShowException(ex);
            }
        }
    }
}
