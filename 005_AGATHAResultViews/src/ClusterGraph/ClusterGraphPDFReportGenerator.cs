/*
 * Exports the cluster graph of every selected SNP summary row to a single PDF. After the user
 * picks a file, each selected probeset is made current, the graph is reloaded, and its view is
 * rendered to a square PNG. Export mode is then ended and the user's probeset restored, even when
 * a render fails, before the images are written. Any exception is reported through the dialog
 * service and is not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_Library.DataAccess.PdfFile;
using DataAccess.Services;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// "Cluster Plots to PDF": draws the cluster graph of each probeset selected in the SNP
    /// summary table (in export mode, so each gets its default allele pair) and hands the images
    /// to SNPSummaryPdf, which lays them out four to a landscape page.
    /// </summary>
    internal class ClusterGraphPDFReportGenerator
    {
        private const int ImageSize = 600;
        /// <summary>
        /// This value is passed to SNPSummaryPdf for both grid dimensions, giving a 2 by 2 grid
        /// that matches four images per page.
        /// </summary>
        private const int ImagesPerRow = 2;

        private readonly ClusterGraphVM _clusterGraph;
        private readonly IDialogService _dialogService;

        public ClusterGraphPDFReportGenerator(ClusterGraphVM clusterGraph, IDialogService dialogService)
        {
            _clusterGraph = clusterGraph;
            _dialogService = dialogService;
        }

        public void GeneratePDFReport()
        {
            var snps = _clusterGraph.SNPSummaryTable.Collection.SelectedRows.Select(r => r.ID).ToList();
            if (snps.Count == 0)
            {
                _dialogService.ShowMessage("Select the probesets whose cluster plots are exported.", "Cluster Plots to PDF");
                return;
            }

            if (!_dialogService.ShowSaveFileDialog("Export Cluster Plots to PDF", ".pdf", out string fileName))
                return;

            // The current probeset is remembered because the loop below switches the graph through
            // every selected probeset.
            var currentSnp = _clusterGraph.CurrentSNP;
            try
            {
                var images = new List<byte[]>();
                _clusterGraph.BeginExport();
                try
                {
                    foreach (var snp in snps)
                    {
                        _clusterGraph.CurrentSNP = snp;
                        _clusterGraph.Reload();
                        images.Add(SaveViewImage(_clusterGraph.View));
                    }
                }
                finally
                {
                    // This runs even when a reload or render throws, so the graph never stays in
                    // export mode or on an exported probeset. The reload redraws the restored one.
                    _clusterGraph.EndExport();
                    _clusterGraph.CurrentSNP = currentSnp;
                    _clusterGraph.Reload();
                }

                var pdf = new SNPSummaryPdf(null, ImagesPerRow, ImagesPerRow, null);
                // A false result carries its reason in message, which is shown to the user; this
                // case raises no exception.
                if (!pdf.DrawDocument(fileName, images, 1, out string message, "Cluster Plots"))
                    _dialogService.ShowMessage(message, "Cluster Plots to PDF");
            }
            catch (Exception ex)
            {
                _dialogService.ShowException(ex);
            }
        }

        private static byte[] SaveViewImage(FrameworkElement view)
        {
            // Measure, Arrange and UpdateLayout give the view a 600 by 600 layout before
            // rendering, independent of its size on screen.
            view.Measure(new Size(ImageSize, ImageSize));
            view.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            view.UpdateLayout();

            var bitmap = new RenderTargetBitmap(ImageSize, ImageSize, 96, 96, PixelFormats.Pbgra32);
            var background = new DrawingVisual();
            // A white rectangle is rendered first because a Pbgra32 bitmap starts transparent, and
            // areas the view leaves undrawn would otherwise stay transparent in the PNG.
            using (var context = background.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, ImageSize, ImageSize));
            }
            bitmap.Render(background);
            bitmap.Render(view);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
