/*
 * Lays a list of image byte arrays out as a grid over landscape A2 pages and saves the result as a
 * PDF with MigraDocCore. The constructor fixes the grid as RowCount by ColCount. DrawDocument then
 * sizes square images from the page size, fills one section and table per page in list order,
 * reports progress, and renders and saves the file. Any exception ends the call with false and its
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using System.Drawing;

namespace AGATHA_Library.DataAccess.PdfFile
{
	public class SNPSummaryPdf
	{
		/// <summary>
		/// Optional callback that receives the fraction of images placed so far (0 to 1) and a
		/// status text.
		/// </summary>
		private readonly Action<double, string> _onProgressUpdated;

		public HashSet<String> FileNames { private get; set; }
		public int RowCount { private get; set; }
		public int ColCount { private get; set; }

		public SNPSummaryPdf(HashSet<String> fileNames, int rowCount, int colCount, Action<double, string> onProgressUpdated)
		{
			this.FileNames = fileNames;
			this.RowCount = rowCount;
			this.ColCount = colCount;
			_onProgressUpdated = onProgressUpdated;
		}

		public bool DrawDocument(string fileName, List<byte[]> images, int types, out String message, string type)
		{
			message = String.Empty;

			try
			{
				// MigraDocCore reads the image bytes through its image source, here ImageSharp's.
				if (ImageSource.ImageSourceImpl == null)
					ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();

				Document document = CreateMigraDocDocument();
				// These points are taken off each cell's share of the page, so the images leave a
				// gap.
				float remainderSpace = 15;

				Unit pageWidth;
				Unit pageHeight;
				PageSetup.GetPageSize(PageFormat.A2, out pageWidth, out pageHeight);
				// Page width is divided by RowCount and page height by ColCount. The smaller share
				// becomes the side of every square image, so it fits both ways.
				double rowSize = (pageWidth.Point) / (double)RowCount - remainderSpace;
				double columnSize = (pageHeight.Point) / (double)ColCount - remainderSpace;
				double imageSize = (columnSize > rowSize) ? rowSize : columnSize;

				int imageCounter = 0;
				int pageSize = ColCount * RowCount;
				// Integer division plus one: with RowCount 4 and ColCount 3 a page holds 12
				// images, so 25 images give 3 pages. If either count is zero, this divides by zero
				// and the catch returns false.
				int pageCounter = images.Count / (pageSize) + 1;
				for (int j = 1; j <= pageCounter; j++)
				{
					Section section = document.AddSection();
					section.PageSetup.PageFormat = PageFormat.A2;
					section.PageSetup.Orientation = MigraDocCore.DocumentObjectModel.Orientation.Landscape;
					Table table = section.AddTable();
					
					for (int columnIndex = 0; columnIndex < ColCount; columnIndex++)
					{
						table.AddColumn().Width = Unit.FromPoint(columnSize);
					}
					
					// imagesInPage is the index one past the last image of page j, not a count. In
					// the example above, page 3 covers index 24 only.
					int imagesInPage;
					if(j * pageSize > images.Count)
					{
						imagesInPage = images.Count;
					}
					else
					{
						imagesInPage = j * pageSize;
					}

					Row row = new Row();
					for (int i = j * pageSize - pageSize; i < imagesInPage; i++)
					{
						// Each page starts at a multiple of pageSize, which is itself a multiple
						// of ColCount. So every page begins a new row, and i % ColCount is the
						// cell within that row.
						if (i % ColCount == 0)
						{
							row = table.AddRow();
							row.Height = Unit.FromPoint(rowSize);
						}

						MigraDocCore.DocumentObjectModel.Shapes.Image image;
						row.Cells[i % ColCount].Format.Alignment = ParagraphAlignment.Center;
						row.Cells[i % ColCount].VerticalAlignment = VerticalAlignment.Center;
						byte[] imageBytes = images[i];
						image = row.Cells[i % ColCount].AddImage(ImageSource.FromBinary(GetMigraDocFilenameFromByteArray(imageBytes), () => imageBytes));
						image.Height = MigraDocCore.DocumentObjectModel.Unit.FromPoint(imageSize);
						image.Width = MigraDocCore.DocumentObjectModel.Unit.FromPoint(imageSize);

						imageCounter++;
						_onProgressUpdated?.Invoke((double)(imageCounter) / images.Count, $"{type}: Image {imageCounter} of {images.Count}");
					}
				}
				
				PdfDocumentRenderer renderer = new PdfDocumentRenderer(true);
				renderer.Document = document;
				renderer.RenderDocument();
				renderer.PdfDocument.Save(fileName);

				return true;
			}
			catch (Exception e)
			{
				message = e.Message;
				return false;
			}
		}

		private String GetMigraDocFilenameFromByteArray(byte[] image)
		{
			// The "base64:" prefixed string names the image for MigraDocCore's image source, which
			// reads the bytes themselves, so no temporary files are written.
			return @"base64:" + Convert.ToBase64String(image);
		}

		private Document CreateMigraDocDocument()
		{
			return new Document()
			{
				DefaultPageSetup =
				{
					RightMargin = Unit.Empty,
					LeftMargin = Unit.Empty,
					TopMargin = Unit.Empty,
					BottomMargin = Unit.Empty,
					Orientation = MigraDocCore.DocumentObjectModel.Orientation.Landscape
				}
			};
		}
	}
}
