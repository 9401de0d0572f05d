/*
 * Hosts the box plot view and, when the button is clicked, copies the rendered chart to the
 * clipboard as a bitmap, reporting any failure through the dialog service.
 */
using AGATHA_ResultViews.Graph;
using DataAccess.Services;
using System;
using Image = System.Drawing.Image;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AGATHA_ResultViews.BoxPlot
{
    public partial class BoxPlotView : UserControl
    {
        private readonly IDialogService _dialogService;
        public BoxPlotView(IDialogService dialogService)
        {
            InitializeComponent();
            _dialogService = dialogService;
        }

        private Image GetImage()
        {
            // Renders the element at its current pixel size and 96 DPI, encodes it as PNG in
            // memory and then loads it as a System.Drawing image for the clipboard.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)VisualControl.ActualWidth, (int)VisualControl.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);
            bmp.Render(VisualControl);
            var stream = new MemoryStream();
            new PngBitmapEncoder { Frames = { BitmapFrame.Create(bmp) } }.Save(stream);
            return Image.FromStream(stream);
        }

        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var image = GetImage();
                DataObject bmpDataObj = new DataObject();
                bmpDataObj.SetData(DataFormats.Bitmap, image);
                Clipboard.SetDataObject(bmpDataObj);
            }
            catch (Exception ex)
            {
                // Any error from rendering or clipboard access is shown in a dialog and not
                // rethrown; nothing is shown if no dialog service was given.
                _dialogService?.ShowException(ex);
            }
        }
    }
}
