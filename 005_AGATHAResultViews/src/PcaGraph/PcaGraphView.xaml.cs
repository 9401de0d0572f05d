/*
 * Renders the TableGrid element to a PNG image in memory and puts it on the clipboard as a bitmap
 * when the button is clicked. Any exception from rendering, encoding or clipboard access is caught
 * and handed to the injected dialog service.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using DataAccess.Services;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;
using SysWindow = System.Windows.Window;
using SysOpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SysSaveFileDialog = Microsoft.Win32.SaveFileDialog;
using WpfApplication = System.Windows.Application;

namespace AGATHA_ResultViews.PcaGraph
{
    /// <summary>
    /// Interaction logic for PcaGraphView.xaml
    /// </summary>
    public partial class PcaGraphView : UserControl
    {
        private IDialogService _dialogService;

        public PcaGraphView(IDialogService dialogService)
        {
            InitializeComponent();
            _dialogService = dialogService; 
        }

        /// <summary>
        /// Despite the handler's name, nothing is written to disk; the rendered image only goes to
        /// the clipboard.
        /// </summary>
        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                System.Drawing.Image image = GetImage();

                DataObject data = new DataObject();
                

                data.SetData(DataFormats.Bitmap, image);
                Clipboard.SetDataObject(data);
            }
            catch (Exception exception)
            {
                // The null-conditional call shows nothing if no service was supplied, but the
                // exception is swallowed either way.
                _dialogService?.ShowException(exception, null);
            }
        }

        private System.Drawing.Image GetImage()
        {
            // The actual size is truncated to whole pixels at 96 DPI, so a width of 300.7 gives a
            // 300-pixel bitmap.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)TableGrid.ActualWidth, (int)TableGrid.ActualHeight, 96d, 96d, System.Windows.Media.PixelFormats.Default);

            rtb.Render(TableGrid);

            MemoryStream stream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            // The PNG bytes stay in the stream, which is then read back into a System.Drawing
            // image.
            encoder.Save(stream);


            return System.Drawing.Image.FromStream(stream);
        }

        private void PcaGraphView_OnLoaded_(object sender, RoutedEventArgs e)
        {
        }
    }

    
}
