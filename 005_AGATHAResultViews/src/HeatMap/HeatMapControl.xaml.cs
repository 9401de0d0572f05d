/*
 * Draws a heat map of the plate that matches the view model's current chromosome, directly in
 * OnRender. It builds a label column sized to the widest row name, a grid of coloured cells,
 * centred row labels, rotated column labels under the grid, and 1 px grid lines. Nothing is drawn
 * when no plate matches. After drawing, the control sets its own Width to fit the grid plus one
 * spare column.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;

namespace AGATHA_ResultViews.HeatMap
{
    public class HeatMapControl : Control
    {
        private static readonly Pen _gridPen;
        private static readonly Brush _labelBrush;
        private static readonly Brush _filteredOutLabelBrush;
        private static readonly Pen _selectionPen;
        private static readonly Pen _missingWellPen;

        /// <summary>
        /// Freezes the pens once so that every render reuses the same immutable instances instead
        /// of building new ones.
        /// </summary>
        static HeatMapControl()
        {
            _gridPen = new Pen(Brushes.Black, 1.0);
            _gridPen.Freeze();

            _labelBrush = Brushes.Black;
            _filteredOutLabelBrush = Brushes.DimGray;
            _selectionPen = new Pen(Brushes.Black, 3);
            _selectionPen.Freeze();
            _missingWellPen = new Pen(Brushes.Gray, 1);
            _missingWellPen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Fills the whole area with a transparent brush so the control takes mouse hits
            // everywhere, not only where cells are painted.
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Transparent, 3),
                new Rect(0, 0, ActualWidth, ActualHeight));
            var tabVM = this.DataContext as HeatMapTabVM;

            var data = tabVM.Plates.FirstOrDefault(x => x.Chromosome == tabVM.CurrentChromosome);
            
            // Set sizes
            var cellSize = 20.0;
            var cellWidth = 30.0;

            var currentCulture = CultureInfo.CurrentUICulture;

            if (data == null)
            {
                return;
            }

            // Compute label size
            var labelWidth = 0.0;

            // The label column is as wide as the widest bold row name plus 20 px of padding; e.g.
            // a widest name of 25 px gives labelWidth 45.
            for (int row = 0; row < data.RowCount; row++)
            {
                var text = GetFormattedText(data.RowNames[row].ToString(), currentCulture, _labelBrush, true);
                if (text.Width + 20.0 > labelWidth)
                {
                    labelWidth = text.Width + 20.0;
                }
            }

            var width = data.ColumnCount * cellWidth;
            var height = data.RowCount * cellSize;

            // Draw the cells
            for (var column = 0; column < data.ColumnCount; column++)
            {
                for (var row = 0; row < data.RowCount; row++)
                {
                    var x = column * cellWidth + labelWidth;
                    var y = row * cellSize;

                    
                    // Rounding both corners up with Math.Ceiling puts each cell's right and bottom
                    // edges exactly on the next cell's left and top edges, so no hairline gaps
                    // show between cells.
                    Rect rect = new Rect(new Point(Math.Ceiling(x), Math.Ceiling(y)), new Point(Math.Ceiling(x + cellWidth), Math.Ceiling(y + cellSize)));
                    drawingContext.DrawRectangle(data.Cells[row, column], null, rect);
                }
            }

            // Draw the rows
            for (var row = 0; row < data.RowCount; row++)
            {
                var y = cellSize * row;

                var text = GetFormattedText(data.RowNames[row].ToString(), currentCulture,
                    _labelBrush, true);

                // Centres the label both in the label column and in its row; with labelWidth 45
                // and text 25 px wide, the label starts at x = 10.
                drawingContext.DrawText(text, new Point((labelWidth / 2.0) - (text.Width / 2.0),
                    y + (cellSize / 2.0) - (text.Height / 2.0)));
               
                // The top edge of row 0 is drawn by the outer rectangle. The 0.5 offset puts the 1
                // px line on a pixel centre so it renders crisp instead of blurred across two
                // pixels.
                if (row != 0)
                {
                    drawingContext.DrawLine(_gridPen,
                        new Point(labelWidth + 0.5, Math.Round(y) + 0.5),
                        new Point(labelWidth + width + 0.5, Math.Round(y) + 0.5));
                }
            }

            // Draw the columns
            for (int column = 0; column <= data.ColumnCount; column++)
            {
                var x = labelWidth + (cellWidth * column);

                var text = GetFormattedText(data.ColumnNames[column].ToString(), currentCulture,
                    _labelBrush, true);

                // Under the -90° rotation, the translated origin maps to screen x = boundary x −
                // textHeight/2 and y = height + 5 + textWidth. The label therefore reads bottom to
                // top, ends 5 px below the grid and is centred on the column's left boundary.
                drawingContext.PushTransform(new RotateTransform(-90));
                drawingContext.PushTransform(new TranslateTransform(-(height + 5 + text.Width),
                    x - (text.Height / 2.0)));
                drawingContext.DrawText(text, new Point(0, 0));
                // The two pops undo the two pushed transforms so that later drawing uses plain
                // coordinates again.
                drawingContext.Pop();
                drawingContext.Pop();
              
                if (column != 0)
                {
                    drawingContext.DrawLine(_gridPen, new Point(Math.Round(x) + 0.5, 0.5),
                        new Point(Math.Round(x) + 0.5, height + 0.5));
                }
            }

            drawingContext.DrawRectangle(null, _gridPen, new Rect(labelWidth + 0.5, 0.5, width, height));

            // Setting Width here makes layout reflect the drawn grid; e.g. labelWidth 45 and 10
            // columns give 45 + 300 + 30 = 375.
            var updatedWidth = labelWidth + (cellWidth * data.ColumnCount) + cellWidth;
            this.Width = updatedWidth;
        }

        /// <summary>
        /// Builds single-line, untrimmed 11 px text in the control's font, forcing bold when asked,
        /// at the DPI scale that ResourcesUtils.GetPixelsPerDip reports.
        /// </summary>
        private FormattedText GetFormattedText(string text, CultureInfo culture, Brush b, bool bold)
        {
            return new FormattedText(text, culture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, bold ? FontWeights.Bold : FontWeight, FontStretch),
                11, b, null, TextFormattingMode.Display, ResourcesUtils.GetPixelsPerDip(this))
            {
                Trimming = TextTrimming.None,
                MaxLineCount = 1
            };
        }
    }
}
