/*
 * Draws annotations as gene structures when the loaded data carries exonCount, exonStarts and
 * exonEnds columns. Otherwise it falls back to the inherited flat-bar drawing. After the one-time
 * load, OnAnnotationsLoaded parses each annotation's exon lists into offsets from its start and
 * stores them in _subAnnotationInfos, which runs parallel to Annotations by index. OnDrawBitmap
 * then uses 30-pixel rows: a colored label at the top, and below it a band holding a thin axis
 * line across the annotation with filled blocks for each exon.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Graph;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Media;
using Brush = System.Drawing.Brush;
using System.Drawing.Drawing2D;
using SmoothingMode = System.Drawing.Drawing2D.SmoothingMode;
using Color = System.Windows.Media.Color;
using DrawingColor = System.Drawing.Color;
using DrawingFontStyle = System.Drawing.FontStyle;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;

namespace AGATHA_ResultViews.WholeGenomeView.Annotation
{
    public class WGVTrackVM_Annotation2 : WGVTrackVM_Annotation
    {
        /// <summary>
        /// Exon boundaries for one annotation, stored as offsets from the annotation's start. Both
        /// arrays have exactly exonCount entries.
        /// </summary>
        private class SubAnnotationInfo
        {
            public readonly long[] StartOffsetArray;
            public readonly long[] StopOffsetArray;

            public SubAnnotationInfo(int exonCount)
            {
                StartOffsetArray = new long[exonCount];
                StopOffsetArray = new long[exonCount];
            }
        }

        /// <summary>
        /// Index j matches Annotations[j]. An entry is null when that annotation's exon data is
        /// missing or cannot be parsed. The whole array is null when the three columns are not all
        /// present.
        /// </summary>
        private SubAnnotationInfo[] _subAnnotationInfos;
        
        public WGVTrackVM_Annotation2(
            string trackName,
            WGVSampleVM sample,
            WGVDataTypeVM dataType,
            ViewProperty<WGVColorMode> colorMode,
            ViewProperty<WGVSortMode> sortMode,
            Action<object, GenomicLocation> onTrackRegionSelected,
            Action<object,WGVAnnotation> onTrackItemSelected,
            IWGVChromosomeCollection chromosomes)
            : base(trackName, sample, dataType, colorMode, null, onTrackRegionSelected, onTrackItemSelected, chromosomes)            
        { }

        protected override void OnAnnotationsLoaded()
        {
            base.OnAnnotationsLoaded();

            if (_otherAnnotationCols == null || _otherAnnotationCols.Count == 0)
            {
                _subAnnotationInfos = null;
                return;
            }

            // Columns are matched by name ignoring case, and only converter columns are usable. If
            // any of the three is absent, the array is cleared and drawing falls back to the base
            // class.
            IConverterTableColumn exonCountColumn = _otherAnnotationCols.FirstOrDefault(column => string.Equals(column.Name, "exonCount", StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;
            if (exonCountColumn != null)
            {

                IConverterTableColumn exonStartColumn = _otherAnnotationCols.FirstOrDefault(column => string.Equals(column.Name, "exonstarts", StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;
                if (exonStartColumn != null)
                {
                    IConverterTableColumn exonEndColumn = _otherAnnotationCols.FirstOrDefault(column => string.Equals(column.Name, "exonEnds", StringComparison.InvariantCultureIgnoreCase)) as IConverterTableColumn;
                    if (exonEndColumn != null)
                    {
                        _subAnnotationInfos = new SubAnnotationInfo[Annotations.Count];
                        for (int j = 0; j < Annotations.Count; j++)
                        {
                            WGVAnnotation annotation = Annotations[j];
                            ITableRow row = annotation.Row;
                            // An entry is built only when all three values are present, the starts
                            // and ends are non-empty, and the count is non-zero.
                            if (exonCountColumn.TryGetValue(row, out int exonCount) &&
                                exonStartColumn.TryGetValue(row, out string exonStarts) &&
                                exonEndColumn.TryGetValue(row, out string exonEnds) &&
                                !string.IsNullOrEmpty(exonStarts) &&
                                !string.IsNullOrEmpty(exonEnds) &&
                                exonCount != 0)
                            {
                                string[] exonStartArray = exonStarts.Split(',');
                                string[] exonEndArray = exonEnds.Split(',');
                                // Both lists must split into the same number of parts and hold at
                                // least exonCount entries. For example, with Location.Start 1000,
                                // exonStarts "1000,1500," and exonEnds "1200,1800," with count 2,
                                // each splits into 3 parts. This yields start offsets [0, 500] and
                                // stop offsets [200, 800].
                                if (exonStartArray.Length == exonEndArray.Length && exonStartArray.Length >= exonCount)
                                {
                                    SubAnnotationInfo sub = new SubAnnotationInfo(exonCount);
                                    bool invalid = false;
                                    for (int i = 0; i < exonCount; i++)
                                    {
                                        // A single unparsable value, or a start greater than its
                                        // stop, discards the whole annotation's exon data rather
                                        // than keeping a partial entry.
                                        if (!Utils.TryParseLong(exonStartArray[i], out long start) ||
                                            !Utils.TryParseLong(exonEndArray[i], out long stop) ||
                                            start > stop)
                                        {
                                            invalid = true;
                                            break;
                                        }

                                        sub.StartOffsetArray[i] = start - annotation.Location.Start;
                                        sub.StopOffsetArray[i] = stop - annotation.Location.Start;
                                    }
                                    if (!invalid)
                                        _subAnnotationInfos[j] = sub;
                                }
                            }
                        }
                        // The array is kept even if every entry stayed null. In that case the
                        // detailed layout is still used, and each annotation is drawn as an axis
                        // line without exon blocks.
                        return;
                    }

                }

            }
            _subAnnotationInfos = null;
        }

        protected override void OnDrawBitmap(DirectBitmap bitmap, Graphics g, GenomicLocation location, int width, int height, GraphRange rangeY, double yScale, double xScale, Color[] colors, List<SelectableItemInfo<WGVAnnotation>> annotationLocations)
        {
            if(_subAnnotationInfos == null)
            {
                base.OnDrawBitmap(bitmap, g, location, width, height, rangeY, yScale, xScale, colors, annotationLocations);
                return;
            }


            long startX = (long)location.Start;
            double max = rangeY.Max;

            // Each row is 28 pixels plus a 2-pixel gap: the label sits at the top, and the band
            // starts rectOffset (14) pixels lower. With height 100, 100 / 30 gives 3 rows.
            int lineHeight = 28 + 2;


            int rowCount = (int)(height / (double)lineHeight);
            if (rowCount == 0)
                return;

            int[] rows = new int[rowCount];

            for (int i = 0; i < rows.Length; i++)
                rows[i] = -1;
            
            Brush[] fontColors = new Brush[colors.Length];
            int[] argbColors = new int[colors.Length];

            for (int i = 0; i < colors.Length; i++)
            {
                DrawingColor dc = colors[i].ToDrawingColor();
                fontColors[i] = new System.Drawing.SolidBrush(dc);
                argbColors[i] = dc.ToArgb();
            }
            Font font = new Font(FontFamily.GenericSansSerif, 8f, DrawingFontStyle.Regular);

            
            // Within a row, the axis line is at y1 + 21, the middle of the band from y1 + 14 to y1
            // + 27. For example, row 1 has y1 = 30, the band at 44–57 and the axis at 51.
            int axisOffset = 21;
            int rectOffset = 14;

            List<SelectedAnnotation> selectedAnnotation = new List<SelectedAnnotation>();
            for (int i = 0; i < Annotations.Count; i++)
            {
                WGVAnnotation row = Annotations[i];

                // As in the base class, scanning stops past the visible stop plus 1000, which
                // relies on Annotations being ordered by start.
                if (!location.Overlaps(row.WGVLocation))
                {
                    if (row.WGVLocation.Start > location.Stop + 1000)
                        break;
                    continue;
                }

                int x1 = ((row.WGVLocation.Start - startX) * xScale).FastRound();
                int x2 = ((row.WGVLocation.Stop - startX) * xScale).FastRound();
                
                // Same greedy row packing as the base class. Placement uses the corrected x2, set
                // below.
                int rowIndex = -1;
                for (int j = 0; j < rows.Length; j++)
                {
                    if (x1 > rows[j])
                    {
                        rowIndex = j;
                        break;
                    }
                }
                int y1;
                if (rowIndex == -1)
                {
                    int minRowIndex = 0;
                    int minValue = rows[0];

                    for (int j = 1; j < rows.Length; j++)
                    {
                        if (rows[j] < minValue)
                        {
                            minValue = rows[j];
                            minRowIndex = j;
                        }
                    }
                    rowIndex = minRowIndex;
                    y1 = rowIndex * lineHeight;
                }
                else
                {
                    y1 = rowIndex * lineHeight;
                }

                int colorIndex = row.ColorIndex < 0 || row.ColorIndex >= colors.Length ? 0 : row.ColorIndex;
                int argbColor = argbColors[colorIndex];

                // The width is forced to at least one pixel and x2 becomes the inclusive right
                // edge. For example, x1 = 10 and x2 = 20 give width2 10 and x2 19, while x1 = x2 =
                // 10 gives width2 1 and x2 10.
                int width2 = Math.Max(1, x2 - x1);
                x2 = x1 + width2 - 1;

                SubAnnotationInfo subAnnotation = _subAnnotationInfos[i];
                int rectY1 = y1 + rectOffset;
                int rectHeight = 14;
                int y2 = rectY1 + rectHeight - 1;

                // The clickable area and the selection frame cover only the band, not the label
                // above it.
                annotationLocations.Add(new SelectableItemInfo<WGVAnnotation>(x1, x2, rectY1, y2, row));
                if (row.IsSelected)
                    selectedAnnotation.Add(new SelectedAnnotation(x1, x2, rectY1, y2));

                // A one-pixel annotation with exon data gets the whole band filled so it stays
                // visible. Without exon data it gets only the axis pixel.
                if (width2 == 1 && subAnnotation != null)
                {
                    bitmap.FillRectangle(x1, rectY1, x2, y2, argbColor);
                }
                else
                {
                    bitmap.DrawLine(x1, y1 + axisOffset, x1 + width2 - 1, y1 + axisOffset, argbColor);

                    if (subAnnotation != null)
                    {
                        for (int j = 0; j < subAnnotation.StartOffsetArray.Length; j++)
                        {
                            // Exon offsets are added back to the annotation start and converted to
                            // pixels relative to the view start, in the same way as x1 and x2.
                            int subStartX = ((row.WGVLocation.Start + subAnnotation.StartOffsetArray[j] - startX) * xScale).FastRound();
                            int subStopX = ((row.WGVLocation.Start + subAnnotation.StopOffsetArray[j] - startX) * xScale).FastRound();                            

                            bitmap.FillRectangle(subStartX, rectY1, subStopX, y2, argbColor);
                        }
                    }


                    if ((x2 - x1) >= 10 && !string.IsNullOrEmpty(row.DisplayName))
                    {                       
                        // The estimated width is a quick filter before MeasureString. The label
                        // must fit both the full bar and its visible part.
                        double symbolWidth = Utils.EstimateStringWidth(row.DisplayName);
                        if (symbolWidth <= width2)
                        {
                            int drawX1 = x1 < 0 ? 0 : x1;
                            int drawX2 = (x2 >= width ? width - 1 : x2) - drawX1;
                            if (symbolWidth <= drawX2)
                            {
                                SizeF size = g.MeasureString(row.DisplayName, font);
                                if (size.Width <= drawX2)
                                {
                                    float dx = (x1 + width2 / 2f) - (size.Width / 2f);
                                    if (dx < 0)
                                        dx = 0;
                                    
                                    if (dx + size.Width >= width)
                                        dx = width - size.Width - 1;                                                                     
                                   
                                    // Unlike the base class, which draws white text on the bar,
                                    // the label is drawn above the band in the annotation's own
                                    // color.
                                    g.DrawString(row.DisplayName, font, fontColors[colorIndex], dx, y1);
                                }
                            }
                        }
                    }
                }

                
                // The row's end uses the corrected inclusive x2.
                rows[rowIndex] = x2;
            }
            DrawSelection(bitmap, selectedAnnotation);
        }
    }
}
