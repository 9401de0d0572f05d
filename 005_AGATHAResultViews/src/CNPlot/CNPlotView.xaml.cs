/*
 * Code-behind for the CN plot view, bound to a CNPlotVM through DataContext. It forwards point
 * selections from the plot control to the view model, copies a rendered image of the plot area to
 * the clipboard, and zooms the plot by changing its size inside a ScrollViewer. Shrinking takes
 * the scroll bars into account, so the plot can settle exactly at the viewport size instead of
 * leaving bars that are only needed because of each other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using AGATHA_ResultViews.CNPlot.Rendering;
using DataAccess.Services;

namespace AGATHA_ResultViews.CNPlot
{
    public partial class CNPlotView
    {
        private readonly IDialogService _dialogService;

        public CNPlotView()
        {
            InitializeComponent();
        }

        public CNPlotView(object viewModel, IDialogService dialogService)
            : this()
        {
            _dialogService = dialogService;
            DataContext = viewModel;
        }

        private void CNPlot_OnPointsSelected(object sender, PointsSelectionEventArgs e)
        {
            // The DataContext is cast directly, so this view works only with a CNPlotVM.
            var vm = (CNPlotVM)DataContext;
            vm.SetSelectedPoints(e.SelectedPoints, e.AddToSelection);
        }

        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteClusterPlotImageTo();
            }
            catch (Exception ex)
            {
                // Failures while copying the image are shown in a dialog instead of reaching the
                // UI thread's handler.
                _dialogService.ShowException(ex, null);
            }
        }

        private void WriteClusterPlotImageTo()
        {
            var content = CNPlotViewContent;
            var targetBitmap = new RenderTargetBitmap(
                (int)content.ActualWidth, (int)content.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            // The content is drawn through a VisualBrush into a new visual, so the image starts at
            // the content's own origin at 96 DPI rather than at its offset inside the window.
            var sourceBrush = new VisualBrush(content);
            var drawingVisual = new DrawingVisual();

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(content.RenderSize));
            }

            targetBitmap.Render(drawingVisual);
            var bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(targetBitmap));
            using (var stream = new MemoryStream())
            {
                bitmapEncoder.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);

                // The PNG bytes are decoded again into a System.Drawing bitmap, which is placed on
                // the clipboard in the Bitmap format.
                using (System.Drawing.Image image = new Bitmap(stream))
                {
                    var image2 = new DataObject();
                    image2.SetData(DataFormats.Bitmap, image);
                    // Passing true keeps the data on the clipboard after the application exits.
                    Clipboard.SetDataObject(image2, true);
                }
            }
        }

        private void IncreaseButtonClick(object sender, RoutedEventArgs e)
        {
            // Each click grows the plot by 10% of its current size, capped at 11520 by 6480: for
            // example 1000 by 600 becomes 1100 by 660.
            cnPlot.Width = Math.Min(cnPlot.ActualWidth * 1.1, 11520);
            cnPlot.Height = Math.Min(cnPlot.ActualHeight * 1.1, 6480);
        }

        private void DecreaseButtonClick(object sender, RoutedEventArgs e)
        {
            bool needToChangeScrollBars = false;
            // A scroll bar's size is counted only when there is something to scroll in its
            // direction, because otherwise that bar takes no space.
            double verticalScrollWidth = ScrollViewer.ScrollableHeight == 0 ? 0 : SystemParameters.VerticalScrollBarWidth;
            double horizontalScrollHeight = ScrollViewer.ScrollableWidth == 0 ? 0 : SystemParameters.HorizontalScrollBarHeight;

            //calculation of width
            double newPlotWidth = Math.Min(cnPlot.ActualWidth * 0.1, ScrollViewer.ScrollableWidth);
            // Shrinking is limited to the scrollable extent, so the plot never becomes smaller
            // than the viewport. The flag is set when this step would remove the horizontal
            // overflow once the vertical bar's width is freed.
            needToChangeScrollBars = newPlotWidth >= ScrollViewer.ScrollableWidth - verticalScrollWidth;
            
            //calculation of height
            double newPlotHeight = Math.Min(cnPlot.ActualHeight * 0.1, ScrollViewer.ScrollableHeight);
            double widthValue, heightValue;
            // When both directions would stop overflowing, the plot is set to the size that fills
            // the viewport without bars: with a width of 1000, a scrollable width of 50 and a
            // 17-pixel bar, the result is 967 instead of 950.
            if (newPlotHeight >= ScrollViewer.ScrollableHeight - horizontalScrollHeight && needToChangeScrollBars)
            {
                widthValue = cnPlot.ActualWidth - (ScrollViewer.ScrollableWidth - verticalScrollWidth);
                heightValue = cnPlot.ActualHeight - (ScrollViewer.ScrollableHeight - horizontalScrollHeight);
            }
            else
            {
                widthValue = cnPlot.ActualWidth - newPlotWidth;
                heightValue = cnPlot.ActualHeight - newPlotHeight;
            }

            // MinWidth and MinHeight are the lower limits for zooming out.
            cnPlot.Width = Math.Max(widthValue, cnPlot.MinWidth);            
            cnPlot.Height = Math.Max(heightValue, cnPlot.MinHeight);
            CheckBlockedScrollBars();
        }

        private void CheckBlockedScrollBars()
        {
            // When each scrollable extent equals the other bar's size, the bars are only needed
            // because of each other. Setting the visibility to Hidden and back to Auto makes the
            // ScrollViewer lay out again and work out which bars it needs.
            if (ScrollViewer.ScrollableWidth == SystemParameters.VerticalScrollBarWidth && 
                ScrollViewer.ScrollableHeight == SystemParameters.HorizontalScrollBarHeight )
            {
                ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }
    }
}
