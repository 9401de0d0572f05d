using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAccess.Services;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using MigraDocument = MigraDocCore.DocumentObjectModel.Document;
using PdfImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// "Cluster Plots to PDF": draws the cluster graph of each probeset selected in the SNP
    /// summary table (in export mode, so each gets its default allele pair) and lays the images
    /// out four to a landscape page.
    /// </summary>
    internal class ClusterGraphPDFReportGenerator
    {
        private const int ImageSize = 600;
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

            var tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempFolder);
            var currentSnp = _clusterGraph.CurrentSNP;
            try
            {
                var images = new List<string>();
                _clusterGraph.BeginExport();
                try
                {
                    foreach (var snp in snps)
                    {
                        _clusterGraph.CurrentSNP = snp;
                        _clusterGraph.Reload();
                        var path = Path.Combine(tempFolder, images.Count + ".png");
                        SaveViewImage(_clusterGraph.View, path);
                        images.Add(path);
                    }
                }
                finally
                {
                    _clusterGraph.EndExport();
                    _clusterGraph.CurrentSNP = currentSnp;
                    _clusterGraph.Reload();
                }

                WritePdf(fileName, images);
            }
            catch (Exception ex)
            {
                _dialogService.ShowException(ex);
            }
            finally
            {
                Directory.Delete(tempFolder, true);
            }
        }

        private static void SaveViewImage(FrameworkElement view, string path)
        {
            view.Measure(new Size(ImageSize, ImageSize));
            view.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            view.UpdateLayout();

            var bitmap = new RenderTargetBitmap(ImageSize, ImageSize, 96, 96, PixelFormats.Pbgra32);
            var background = new DrawingVisual();
            using (var context = background.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, ImageSize, ImageSize));
            }
            bitmap.Render(background);
            bitmap.Render(view);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                encoder.Save(stream);
            }
        }

        private static void WritePdf(string fileName, List<string> images)
        {
            if (PdfImageSource.ImageSourceImpl == null)
                PdfImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();

            var document = new MigraDocument();
            document.DefaultPageSetup.Orientation = Orientation.Landscape;
            var cellSize = Unit.FromCentimeter(8.5);
            for (int i = 0; i < images.Count; i += ImagesPerRow * ImagesPerRow)
            {
                var table = document.AddSection().AddTable();
                for (int c = 0; c < ImagesPerRow; c++)
                    table.AddColumn(cellSize);

                MigraDocCore.DocumentObjectModel.Tables.Row row = null;
                for (int j = i; j < Math.Min(images.Count, i + ImagesPerRow * ImagesPerRow); j++)
                {
                    if ((j - i) % ImagesPerRow == 0)
                        row = table.AddRow();
                    var image = row.Cells[(j - i) % ImagesPerRow].AddImage(PdfImageSource.FromFile(images[j]));
                    image.Width = cellSize;
                    image.Height = cellSize;
                }
            }

            var renderer = new PdfDocumentRenderer(true) { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(fileName);
        }
    }
}
