/*
 * Draws table rows as a scatter plot of two numeric columns into a bitmap and turns clicks, lasso
 * selections and right-clicks into selection changes on the view model. Rendering works in layers.
 * When filtered-out rows are shown, they are drawn first in light gray. Rows that pass the filter
 * are drawn next, with their own colors and shapes, and selection markers go on top. Each drawn
 * point is added to Locations together with its 10×10 rectangle. When IsShowLines is on, the
 * points are also grouped by sample name and joined into polylines. Selection goes through sample
 * names read by GetSampleName, so picking one row acts on its whole sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_Resources;

namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// Mega Region CN Plot Control
    /// </summary>
    public class MegaRegionCNPlotControl : GraphControl<RowVM>
    {
        /// <summary>
        /// The handler runs whenever a new DataContext is assigned, so MinWidth follows the label
        /// count of each view model.
        /// </summary>
        public MegaRegionCNPlotControl()
        {
            DataContextChanged += MegaRegionCNPlotDataContextChanged;
        }

        public bool IsShowLines
        {
            get { return (bool)GetValue(IsShowLinesProperty); }
            set { SetValue(IsShowLinesProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes any toggle of this flag run OnRender again; lines are off by
        /// default.
        /// </summary>
        public static readonly DependencyProperty IsShowLinesProperty =
            DependencyProperty.Register("IsShowLines",
                typeof(bool), typeof(MegaRegionCNPlotControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Example: 10 labels give a MinWidth of 10 * 20 + 20 = 220; a null LabelList gives 20. A
        /// DataContext of any other type leaves MinWidth unchanged.
        /// </summary>
        private void MegaRegionCNPlotDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is MegaRegionCNPlotVM graph))
            {
                return;
            }

            // Ensure minimum width that allows much information.
            MinWidth = (graph.LabelList?.Count ?? 0) * 20 + 20;
        }

        /// <summary>
        /// Connecting lines are sent straight to the drawing context before the bitmap, so the
        /// bitmap image is layered above them. Every early return happens before PushClip, so the
        /// clip is pushed and popped only on a full render.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var graph = DataContext as MegaRegionCNPlotVM;
            // This is a deferred query over the ids of checked samples. Each Contains call below
            // runs it again and compares it with the row's first value.
            var selectedSamples = graph?.Samples.Where(x => x.IsChecked).Select(x => x.Id);
            if (graph?.Table == null || graph.ShapePicker == null || graph.ColorPicker == null || 
                !graph.IsGraphValid || graph.ColumnX == null || graph.ColumnY == null)
            {
                return;
            }

            // coords maps a data pair to a pixel point using the current RangeX and RangeY.
            var coords = new BitmapCoordinate(RangeX, RangeY, RenderSize);
            
            var renderSize = RenderSize;
            int width = (int) renderSize.Width;
            int height = (int) renderSize.Height;
            // The int casts truncate, so a render size below one pixel (for example 0.8 wide)
            // gives 0 and stops rendering.
            if (!coords.IsValid || renderSize.IsEmpty || width <= 0 || height <= 0)
            {
                return;
            }

            var xRetriever = graph.ColumnXRetriever;
            var yRetriever = graph.ColumnYRetriever;

            // Create bitmap.
            var bmp = BitmapFactory.New(width, height);
            
            // Accumulated points per sample.
            var sampleLinePoints = !IsShowLines ? null : new Dictionary<string, IList<Point>>();
            
            // Clip rendering to draw area.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));

            // Draw data points.
            Locations.Clear();
            // Points whose 10×10 marker rectangle misses this area entirely are neither drawn nor
            // added to Locations.
            var area = new System.Drawing.Rectangle(0, 0, width, height);
            ShapeManagerVM shapeManager = graph.ShapePicker.ShapeManager;
            ColorManagerVM colorManager = graph.ColorPicker.ColorManager;
            // Rows failing the filter are drawn only while the table shows all rows, in light gray
            // with no outline. They are drawn before the passing rows, so passing rows paint over
            // them.
            if (!graph.Table.ShowFilteredOnly)
            {
                var grayColor = Colors.LightGray;
                foreach (var row in graph.Table.Collection.Where(s => !s.PassedFilter))
                {
                    // important: Live table doesn't have current sample name updated
                    // with name which still needs to be validated for duplicates
                    if (!selectedSamples.Contains<object>(row.Values[0]) || !GetValue(xRetriever, yRetriever, row, out var value1, out var value2))
                    {
                        // A row is skipped if its first value is not the id of a checked sample,
                        // or if either axis value cannot be read.
                        continue;
                    }
                    var pt = coords.GetPoint(value1, value2);
                    var location = GetRectangle(pt);
                    if (location.IntersectsWith(area))
                    {
                        DrawDataPoint(bmp, location, grayColor, null, GetShape(row, shapeManager));
                        Locations.Add(new Tuple<RowVM, System.Drawing.Rectangle, System.Drawing.Point>(row, location, pt));
                        if (sampleLinePoints != null)
                        {
                            // A null sample name would throw as a dictionary key, so such rows
                            // add no line point.
                            var sampleName = GetSampleName(graph, row);
                            // This continue skips only the line point; the marker is already drawn
                            // and added to Locations.
                            if (sampleName == null)
                            {
                                continue;
                            }
                            // Points are grouped with the default string comparer, which is
                            // case-sensitive, so names that differ only in case form separate
                            // groups here.
                            if (!sampleLinePoints.ContainsKey(sampleName))
                            {
                                sampleLinePoints[sampleName] = new List<Point>();
                            }

                            sampleLinePoints[sampleName].Add(new Point(pt.X, pt.Y));
                        }
                    }
                }
            }

            // Rows passing the filter are always drawn, whatever ShowFilteredOnly says.
            foreach (var row in graph.Table.Collection.Where(s => s.PassedFilter))
            {
                // important: Live table doesn't have current sample name updated
                // with name which still needs to be validated for duplicates
                if (!selectedSamples.Contains<object>(row.Values[0]) || !GetValue(xRetriever, yRetriever, row, out var value1,
                    out var value2))
                {
                    continue;
                }
                System.Drawing.Point pt = coords.GetPoint(value1, value2);
                System.Drawing.Rectangle location = GetRectangle(pt);
                if (location.IntersectsWith(area))
                {
                    // This is here to support preserving color factor custom colors
                    var color = colorManager?.GetColor(row) ?? Colors.RoyalBlue;
                    // The marker gets a black outline, and its fill falls back to RoyalBlue when
                    // there is no color manager.
                    DrawDataPoint(bmp, location, color, Black, GetShape(row, shapeManager));
                    Locations.Add(new Tuple<RowVM, System.Drawing.Rectangle, System.Drawing.Point>(row, location, new System.Drawing.Point(pt.X, pt.Y)));
                    if (sampleLinePoints != null)
                    {
                        var sampleName = GetSampleName(graph, row);
                        if (sampleName == null)
                        {
                            continue;
                        }
                        if (!sampleLinePoints.ContainsKey(sampleName))
                        {
                            sampleLinePoints[sampleName] = new List<Point>();
                        }

                        sampleLinePoints[sampleName].Add(new Point(pt.X, pt.Y));
                    }
                }
            }

            // Selection markers are drawn for every selected row, with no check on the filter or
            // on the checked samples.
            foreach (var row in graph.Table.Collection.Where(s => s.IsSelected))
            {
                if (!GetValue(xRetriever, yRetriever, row, out var value1, out var value2)) continue;
                System.Drawing.Point pt = coords.GetPoint(value1, value2);
                System.Drawing.Rectangle location = GetRectangle(pt);
                if (location.IntersectsWith(area))
                {
                    DrawSelectionPoint(bmp, pt);
                }
            }

            if (sampleLinePoints != null)
            {
                foreach (var linePoint in sampleLinePoints)
                {
                   // The first row in the whole collection whose sample name matches
                   // case-insensitively decides both the line color and the pen width: 3 if that
                   // row is selected, otherwise 1.
                   var lineRow = graph.Table.Collection.FirstOrDefault(row => string.Equals(GetSampleName(graph, row), linePoint.Key, StringComparison.InvariantCultureIgnoreCase));
                   if (lineRow != null)
                   {
                       var lineColor = colorManager != null ? new SolidColorBrush(colorManager.GetColor(lineRow)) : Brushes.Green;
                       // Points are sorted by X so each sample's line runs left to right. A sample
                       // with a single visible point draws no line.
                       var orderedPoints = linePoint.Value.OrderBy(point => point.X).ToList();
                       if (orderedPoints.Count >= 2)
                       {
                           for (int i = 1; i < orderedPoints.Count; i++)
                           {
                               drawingContext.DrawLine(
                                   new Pen(lineColor, lineRow.IsSelected ? 3 : 1), 
                                   orderedPoints[i - 1], 
                                   orderedPoints[i]);
                           }
                       }
                   }
                }
            }

            // The bitmap is frozen before it is handed to the drawing context.
            bmp.Freeze();
            drawingContext.DrawImage(bmp, new Rect(0, 0, width, height));

            // Restore the clipping.
            drawingContext.Pop();
        }

        private static GraphShape GetShape(RowVM row, ShapeManagerVM shapeManager)
        {
            // A missing shape manager, or a null shape from it, gives a circle.
            return shapeManager?.GetShape(row) ?? GraphShape.Circle;
        }

        private static System.Drawing.Rectangle GetRectangle(System.Drawing.Point point)
        {
            // This gives a 10×10 box centred on the point. For example, (100, 50) becomes x 95, y
            // 45, width 10, height 10.
            return new System.Drawing.Rectangle(point.X - 5, point.Y - 5, 10, 10);
        }

        /// <summary>
        /// The method returns true only when both retrievers succeed. The NaN defaults are
        /// overwritten by the TryGetValue out parameters.
        /// </summary>
        private bool GetValue(IValueRetriever<float> xRetriever, IValueRetriever<float> yRetriever, RowVM row, out float x, out float y)
        {
            x = float.NaN;
            y = float.NaN;

            if (!xRetriever.TryGetValue(row, out x))
            {
                return false;
            }
            if (!yRetriever.TryGetValue(row, out y))
            {
                return false;
            }

            return true;
        }

        private static string GetSampleName(MegaRegionCNPlotVM graph, RowVM row)
        {
            string sampleName = null;
            // When the retriever is null, the lifted expression becomes false and sampleName stays
            // null. So the result is null both when there is no retriever and when the lookup
            // fails. The three helpers below follow the same pattern.
            if (!graph.SampleNameRetriever?.TryGetValue(row, out sampleName) ?? false)
            {
                return null;
            }
            return sampleName;
        }

        private static string GetCNRegion(MegaRegionCNPlotVM graph, RowVM row)
        {
            string cnRegion = null;
            if (!graph.CNRegionRetriever?.TryGetValue(row, out cnRegion) ?? false)
            {
                return null;
            }
            return cnRegion;
        }

        private static string GetCNState(MegaRegionCNPlotVM graph, RowVM row)
        {
            string cnState = null;
            if (!graph.CNStateRetriever?.TryGetValue(row, out cnState) ?? false)
            {
                return null;
            }
            return cnState;
        }

        private static string GetTotalCNState(MegaRegionCNPlotVM graph, RowVM row)
        {
            string totalCNState = null;
            if (!graph.TotalCNStateRetriever?.TryGetValue(row, out totalCNState) ?? false)
            {
                return null;
            }
            return totalCNState;
        }
        
        /// <summary>
        /// With Ctrl or Shift held, the click toggles by the row's IsSelected: the row's sample is
        /// removed if selected, otherwise added with true. A plain click adds it with false.
        /// </summary>
        protected override void OnItemClicked(RowVM item)
        {
            if (!(DataContext is MegaRegionCNPlotVM graph) || item == null)
            {
                return;
            }

            if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
            {
                if (item.IsSelected)
                {
                    graph.RemoveSampleFromSelection(new string[] {GetSampleName(graph, item)});
                }
                else
                {
                    graph.AddSamplesToSelection(new string[] { GetSampleName(graph, item) }, true);
                }
            }
            else
            {
                graph.AddSamplesToSelection(new string[] { GetSampleName(graph, item) }, false);
            }
        }

        /// <summary>
        /// An empty list is returned when data is not a row or there is no view model. Values may
        /// be null when a retriever is missing.
        /// </summary>
        protected override List<KeyValuePair<string, string>> GetTooltipInfo(object data)
        {
            var tokens = new List<KeyValuePair<string, string>>();

            if (!(data is RowVM current))
            {
                return tokens;
            }

            if (!(DataContext is MegaRegionCNPlotVM graph))
            {
                return tokens;
            }

            // Sample Name
            var sampleName = GetSampleName(graph, current);
            tokens.Add(new KeyValuePair<string, string>("Sample:", sampleName));
            
            // CN Region
            var cnRegion = GetCNRegion(graph, current);
            tokens.Add(new KeyValuePair<string, string>("CN Region:", cnRegion));
            
            // Sample CN State
            var totalCNState = GetTotalCNState(graph, current);
            tokens.Add(new KeyValuePair<string, string>("Sample CN State:", totalCNState));
            // The per-row CN State line is added only when the sample-level state is "N/A",
            // compared ignoring case.
            if (string.Equals(totalCNState, "N/A", StringComparison.InvariantCultureIgnoreCase))
            {
                // CN State
                var cnState = GetCNState(graph, current);
                tokens.Add(new KeyValuePair<string, string>("CN State:", cnState));
            }

            return tokens;
        }
        
        /// <summary>
        /// Rows whose sample name is null or empty are dropped. Holding Ctrl or Shift passes true,
        /// the same as a modified click.
        /// </summary>
        protected override void OnLassoCompleted(List<RowVM> lassoItems)
        {
            var graph = DataContext as MegaRegionCNPlotVM;

            if (graph == null || lassoItems == null)
            {
                return;
            }

            var sampleNames = lassoItems.Select(row => GetSampleName(graph, row))
                .Where(sampleName => !string.IsNullOrEmpty(sampleName));
            graph.AddSamplesToSelection(sampleNames, ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed);
        }

        /// <summary>
        /// The menu opens only while at least one row is selected. The event is marked handled, but
        /// the base handler still runs afterwards.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (DataContext is MegaRegionCNPlotVM graph && graph.Table != null &&
                graph.Table.Collection.SelectionCount > 0)
            {
                e.Handled = true;

                MegaRegionCNPlotContextMenu menu = new MegaRegionCNPlotContextMenu(graph.Table);
                menu.Closed += menu_Closed;
                menu.PlacementTarget = this;
                menu.IsOpen = true;

                InvalidateVisual();
            }
    
            base.OnMouseRightButtonDown(e);
        }
        
        /// <summary>
        /// The handler detaches itself so a closed menu raises no further redraws, then redraws
        /// once to show any changes made from the menu.
        /// </summary>
        private void menu_Closed(object sender, RoutedEventArgs e)
        {
            if (sender is MegaRegionCNPlotContextMenu contextMenu)
            {
                contextMenu.Closed -= menu_Closed;
                InvalidateVisual();
            }
        }
    }
}
