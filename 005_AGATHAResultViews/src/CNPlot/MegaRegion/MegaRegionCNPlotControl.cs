/*
 * Plots CN segment rows of the bound MegaRegionCNPlotVM as a scatter of markers and, when
 * IsShowLines is set, joins each sample's points with lines. OnRender paints markers into a bitmap
 * in up to three passes: filtered-out rows in gray, rows that passed the filter in their picked
 * colour, then a marker for selected rows. While painting, it refills the base's Locations list
 * and collects line points per sample name. Clicks, lasso results and the right-click menu turn
 * rows back into sample names and hand them to the view model's selection methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_Resources;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using Rectangle = System.Drawing.Rectangle;
using DrawingPoint = System.Drawing.Point;

namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    public class MegaRegionCNPlotControl : GraphControl<RowVM>
    {
        public MegaRegionCNPlotControl()
        {
            DataContextChanged += MegaRegionCNPlotDataContextChanged;
        }

        /// <summary>
        /// Reserves about 20 pixels per label plus one spare slot, so 4 labels give a MinWidth of
        /// (4 + 1) * 20 = 100; a missing label list counts as zero and gives 20.
        /// </summary>
        void MegaRegionCNPlotDataContextChanged(
                object sender,
                DependencyPropertyChangedEventArgs e)
        {
            var graph = DataContext as MegaRegionCNPlotVM;
            if (graph == null)
            {
                return;
            }

            this.MinWidth = ((graph.LabelList?.Count ?? 0) + 1) * 20;
        }

        [SuppressMessage(
                 "ReSharper",
                 "CyclomaticComplexity",
                 Justification = "Complexity is ok.")]
        [SuppressMessage(
                 "ReSharper",
                 "ExcessiveIndentation",
                 Justification = "Indentation is ok.")]
        [SuppressMessage(
                 "ReSharper",
                 "FunctionComplexityOverflow",
                 Justification = "Method is long.")]
        protected override void OnRender(DrawingContext drawingContext)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            var graph = DataContext as MegaRegionCNPlotVM;

            // Drawing needs the table, both pickers, valid graph state and both axis columns;
            // without all of them the control stays blank.
            if (graph == null
                    || graph.Table == null
                    || graph.ShapePicker == null
                    || graph.ColorPicker == null
                    || !graph.IsGraphValid
                    || graph.ColumnX == null
                    || graph.ColumnY == null)
            {
                return;
            }

            // Only rows whose first value matches the Id of a checked sample are drawn in the
            // first two passes; the selection pass does not use this list.
            var selectedSamples = (
                    from x in graph.Samples
                    where x.IsChecked
                    select x.Id).ToList();

            // pnt turns data values into pixel points from RangeX, RangeY and the render size; w
            // and h truncate the size, so a width of 0.6 gives w = 0 and nothing is drawn.
            var pnt = new BitmapCoordinate(RangeX, RangeY, RenderSize);
            var size = RenderSize;

            var w = (int)size.Width;
            var h = (int)size.Height;
            if (!pnt.IsValid || size.IsEmpty || w <= 0 || h <= 0)
            {
                return;
            }

            IValueRetriever<float> xRetriever = graph.ColumnXRetriever;
            IValueRetriever<float> yRetriever = graph.ColumnYRetriever;

            // Markers go into this bitmap, while lines are drawn straight into the drawing
            // context.
            var pngImage = BitmapFactory.New(w, h);

            // A null dictionary means lines are off, and each pass then skips collecting points
            // after drawing the marker.
            var linePoints = IsShowLines
                    ? new Dictionary<string, IList<Point>>()
                    : null;

            // The clip keeps the lines inside the control; it stays active until the Pop at the
            // end of the method.
            drawingContext.PushClip(
                    new RectangleGeometry(new Rect(0, 0, w, h)));

            // Locations is rebuilt on every render, so hit testing only sees rows drawn in this
            // pass.
            Locations.Clear();
            var plotRect = new Rectangle(0, 0, w, h);

            var shapeMRU = graph.ShapePicker.ShapeManager;
            var colorMRU = graph.ColorPicker.ColorManager;

            // When the table does not show filtered rows only, rows that failed the filter are
            // drawn first in light gray with no outline, so later passes paint over them.
            if (!graph.Table.ShowFilteredOnly)
            {
                Color nonFilteredColor = Colors.LightGray;
                foreach (RowVM row in
                        from s in graph.Table.Collection
                        where !s.PassedFilter
                        select s)
                {
                    float x, y;
                    // A row needs both an x and a y value; if either retriever fails, the row is
                    // neither drawn nor added to Locations.
                    if (!selectedSamples.Contains(row.Values[0])
                            || !GetValue(xRetriever, yRetriever, row, out x, out y))
                    {
                        continue;
                    }

                    var dataPoint = pnt.GetPoint(x, y);
                    Rectangle rect = GetRectangle(dataPoint);

                    // The test uses the 10x10 marker box and not the centre, so a point just past
                    // the edge is still drawn partly visible.
                    if (!rect.IntersectsWith(plotRect))
                    {
                        continue;
                    }

                    DrawDataPoint(
                            pngImage,
                            rect,
                            nonFilteredColor,
                            null,
                            GetShape(row, shapeMRU));

                    Locations.Add(
                            new Tuple<RowVM, Rectangle, DrawingPoint>(
                                    row,
                                    rect,
                                    dataPoint));

                    if (linePoints == null)
                    {
                        continue;
                    }
                    // A null sample name is not a legal dictionary key. A row whose sample name
                    // cannot be read is drawn but joins no line.
                    var sampleName = GetSampleName(graph, row);
                    if (sampleName == null)
                    {
                        continue;
                    }
                    if (!linePoints.ContainsKey(sampleName))
                    {
                        linePoints[sampleName] = new List<Point>();
                    }

                    linePoints[sampleName].Add(new Point(dataPoint.X, dataPoint.Y));
                }
            }

            // Rows that passed the filter are drawn after the gray ones, so their black-outlined
            // markers stay on top where points overlap.
            foreach (RowVM row in
                    from s in graph.Table.Collection
                    where s.PassedFilter
                    select s)
            {
                float x, y;
                if (!selectedSamples.Contains(row.Values[0])
                        || !GetValue(xRetriever, yRetriever, row, out x, out y))
                {
                    continue;
                }

                var dataPoint = pnt.GetPoint(x, y);
                Rectangle rect = GetRectangle(dataPoint);

                if (!rect.IntersectsWith(plotRect))
                {
                    continue;
                }

                // Without a colour manager, every passing row is drawn in RoyalBlue.
                Color color = colorMRU?.GetColor(row) ?? Colors.RoyalBlue;
                DrawDataPoint(
                        pngImage,
                        rect,
                        color,
                        Black,
                        GetShape(row, shapeMRU));

                Locations.Add(
                        new Tuple<RowVM, Rectangle, DrawingPoint>(
                                row,
                                rect,
                                new DrawingPoint(dataPoint.X, dataPoint.Y)));

                if (linePoints == null)
                {
                    continue;
                }
                var sampleName = GetSampleName(graph, row);
                if (sampleName == null)
                {
                    continue;
                }
                if (!linePoints.ContainsKey(sampleName))
                {
                    linePoints[sampleName] = new List<Point>();
                }

                linePoints[sampleName].Add(new Point(dataPoint.X, dataPoint.Y));
            }

            // The selection overlay does not check the filter or the checked samples, so any
            // selected row with both values and a box inside the plot gets a marker.
            foreach (RowVM row in
                    from s in graph.Table.Collection
                    where s.IsSelected
                    select s)
            {
                float x, y;
                if (!GetValue(xRetriever, yRetriever, row, out x, out y))
                {
                    continue;
                }

                var dataPoint = pnt.GetPoint(x, y);
                Rectangle rect = GetRectangle(dataPoint);
                if (!rect.IntersectsWith(plotRect))
                {
                    continue;
                }

                DrawSelectionPoint(pngImage, dataPoint);
            }

            // Draw lines:
            if (linePoints != null)
            {
                // Each key is a sample name, and its points come from both marker passes.
                foreach (var linePoint in linePoints)
                {
                    //find related row:
                    var selectedRow = graph.Table.Collection.FirstOrDefault(row => String.Equals(GetSampleName(graph, row), linePoint.Key, StringComparison.InvariantCultureIgnoreCase));

                    //Not possible, but if somehow the row is missing then skip:
                    if (selectedRow == null) continue;

                    // The line colour comes from the first row in the whole table whose sample
                    // name matches case-insensitively, or green when no colour manager exists.
                    var color = colorMRU != null ? new SolidColorBrush(colorMRU.GetColor(selectedRow)) : Brushes.Green;

                    // If any of that sample's rows has a Sample CN State of "N/A", the whole line
                    // is drawn in black.
                    if (graph.Table.Collection.Where(row => String.Equals(GetSampleName(graph, row), linePoint.Key, StringComparison.InvariantCultureIgnoreCase)).Any(row => GetTotalCNState(graph, row) == "N/A"))
                    {
                        color = Brushes.Black;
                    }

                    // Points are joined in order of rising X, so the line runs left to right; a
                    // sample with a single point gets no line.
                    var orderedPoints = linePoint.Value.OrderBy(point => point.X).ToList();

                    if (orderedPoints.Count < 2)
                    {
                        continue;
                    }

                    for (var i = 1; i < orderedPoints.Count; i++)
                    {
                        // Line width is 3 when the matching row from the colour lookup is
                        // selected, otherwise 1.
                        drawingContext.DrawLine(new Pen(color, selectedRow.IsSelected ? 3 : 1), orderedPoints[i - 1], orderedPoints[i]);
                    }
                }
            }

            // The lines are issued before this image, so the bitmap is composited over them.
            pngImage.Freeze();

            drawingContext.DrawImage(
                    pngImage,
                    new Rect(0, 0, w, h));

            drawingContext.Pop();
        }

        private static GraphShape GetShape(
                RowVM row,
                ShapeManagerVM shapeManager)
        {
            return shapeManager?.GetShape(row)
                    ?? GraphShape.Circle;
        }

        /// <summary>
        /// Builds the 10x10 marker box centred on the point: (50, 30) gives a box at (45, 25) of
        /// size 10.
        /// </summary>
        private static Rectangle GetRectangle(DrawingPoint point)
        {
            return new Rectangle(point.X - 5, point.Y - 5, 10, 10);
        }

        /// <summary>
        /// Returns true only when both retrievers give a value; x and y start as NaN because out
        /// parameters must be assigned before any return.
        /// </summary>
        private bool GetValue(
                IValueRetriever<float> xRetriever,
                IValueRetriever<float> yRetriever,
                RowVM row,
                out float x,
                out float y)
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

        /// <summary>
        /// Returns null when the retriever is missing or cannot read the row; the three getters
        /// below follow the same pattern with their own retrievers.
        /// </summary>
        private static string GetSampleName(MegaRegionCNPlotVM graph, RowVM row)
        {
            string value = null;
            return !((graph.SampleNameRetriever?.TryGetValue(row, out value)) ?? false) ? null : value;
        }
        private static string GetCNRegion(MegaRegionCNPlotVM graph, RowVM row)
        {
            string value = null;
            return !((graph.CNRegionRetriever?.TryGetValue(row, out value)) ?? false) ? null : value;
        }
        private static string GetCNState(MegaRegionCNPlotVM graph, RowVM row)
        {
            string value = null;
            return !((graph.CNStateRetriever?.TryGetValue(row, out value)) ?? false) ? null : value;
        }
        private static string GetTotalCNState(MegaRegionCNPlotVM graph, RowVM row)
        {
            string value = null;
            return !((graph.TotalCNStateRetriever?.TryGetValue(row, out value)) ?? false) ? null : value;
        }

        /// <summary>
        /// With Ctrl or Shift held, a click toggles the clicked row's sample in or out of the
        /// selection; a plain click calls AddSamplesToSelection with false.
        /// </summary>
        protected override void OnItemClicked(RowVM item)
        {
            var graph = DataContext as MegaRegionCNPlotVM;
            if (graph == null || item == null) return;

            if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
            {
                if (item.IsSelected)
                {
                    graph.RemoveSampleFromSelection(new[] { GetSampleName(graph, item) });
                }
                else
                {
                    graph.AddSamplesToSelection(new[] { GetSampleName(graph, item) }, true);
                }
            }
            else
            {
                graph.AddSamplesToSelection(new[] { GetSampleName(graph, item) }, false);
            }
        }

        /// <summary>
        /// Always lists the sample, CN region and Sample CN State, and adds the row's own CN State
        /// only when the sample state is "N/A".
        /// </summary>
        protected override List<KeyValuePair<string, string>> GetTooltipInfo(object data)
        {
            var tooltipInfo = new List<KeyValuePair<string, string>>();
            var row = data as RowVM;
            if (row == null)
            {
                return tooltipInfo;
            }

            var graph = DataContext as MegaRegionCNPlotVM;
            if (graph == null)
            {
                return tooltipInfo;
            }

            var sampleCell = GetSampleName(graph, row);
            tooltipInfo.Add(
                    new KeyValuePair<string, string>("Sample:", sampleCell));
            var cnRegion = GetCNRegion(graph, row);
            tooltipInfo.Add(
                    new KeyValuePair<string, string>("CN Region:", cnRegion));

            var sampleCNState = GetTotalCNState(graph, row);
            tooltipInfo.Add(
                    new KeyValuePair<string, string>("Sample CN State:", sampleCNState));
            
            if (String.Equals(sampleCNState, "N/A", StringComparison.InvariantCultureIgnoreCase))
            {
                var cnState = GetCNState(graph, row);
                tooltipInfo.Add(
                        new KeyValuePair<string, string>("CN State:", cnState));
            }
            
            return tooltipInfo;
        }

        /// <summary>
        /// Rows without a sample name are dropped, and the modifier keys decide the flag passed to
        /// AddSamplesToSelection, the same way as for a modifier click.
        /// </summary>
        protected override void OnLassoCompleted(List<RowVM> lassoItems)
        {
            var graph = DataContext as MegaRegionCNPlotVM;
            if (graph == null || lassoItems == null) return;

            var sampleIDs = lassoItems.Select(row => GetSampleName(graph, row)).Where(sampleName => !String.IsNullOrEmpty(sampleName));
            graph.AddSamplesToSelection(sampleIDs, ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed);
        }

        /// <summary>
        /// The context menu opens only when the table has selected rows; the event is marked
        /// handled, but the base handler still runs afterwards.
        /// </summary>
        protected override void OnMouseRightButtonDown(
                System.Windows.Input.MouseButtonEventArgs e)
        {
            var vm = DataContext as MegaRegionCNPlotVM;

            if (vm?.Table != null && vm.Table.Collection.SelectionCount > 0)
            {
                e.Handled = true;
                var menu = new MegaRegionCNPlotContextMenu(vm.Table);
                menu.Closed += menu_Closed;
                menu.PlacementTarget = this;
                menu.IsOpen = true;
                this.InvalidateVisual();
            }

            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Unsubscribes so this menu instance holds no handler after closing, then redraws the
        /// plot.
        /// </summary>
        private void menu_Closed(object sender, RoutedEventArgs e)
        {
            var menu = sender as MegaRegionCNPlotContextMenu;
            if (menu != null)
            {
                menu.Closed -= menu_Closed;
                this.InvalidateVisual();
            }
        }
        
        /// <summary>
        /// AffectsRender in the metadata makes any change to this property run OnRender again.
        /// </summary>
        public bool IsShowLines
        {
            get { return (bool)GetValue(IsShowLinesProperty); }
            set { SetValue(IsShowLinesProperty, value); }
        }

        public static readonly DependencyProperty IsShowLinesProperty =
            DependencyProperty.Register(
                "IsShowLines",
                typeof(bool),
                typeof(MegaRegionCNPlotControl),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
