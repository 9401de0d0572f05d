/*
 * Draws the scatter plot as one bitmap in which each table row with numeric X and Y values becomes
 * a 10-pixel marker placed by the current axis ranges. Rows that fail the filter are drawn first
 * in light gray, unless only filtered rows are shown. Passing rows are painted over them in their
 * picked color and shape, and selection highlights go on top. Every drawn marker's row, box and
 * center are recorded in Locations, which is rebuilt on each render. Click and lasso handlers turn
 * picked rows into the table selection, with Control or Shift extending it. A right-click with a
 * selection opens a context menu and repaints when the menu closes.
 */
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ShapeManager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.Column;
using Color = System.Windows.Media.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;

namespace AGATHA_ResultViews.ScatterPlot
{
    public class ScatterPlotControl : GraphControl<RowVM>
    {
        public ScatterPlotControl()
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn until the data context supplies a table, both pickers and both
            // columns and reports a valid graph; the axis ranges come from the base graph and are
            // only read here.
            ScatterPlotVM vm = DataContext as ScatterPlotVM;
            if (vm == null || vm.Table == null || vm.ShapePicker == null || vm.ColorPicker == null || vm.IsGraphValid == false || vm.ColumnX == null || vm.ColumnY == null)
                return;
            Size size = RenderSize;
            int width = (int)size.Width;
            int height = (int)size.Height;
            // Width and height are truncated to whole pixels, so a render size under one pixel
            // gives 0 and skips drawing.
            if (size.IsEmpty || width <= 0 || height <= 0)
                return;

            ShapeManagerVM shapeManager = vm.ShapePicker.ShapeManager;
            ColorManagerVM colorManager = vm.ColorPicker.ColorManager;
            bool showFilteredOnly = vm.Table.ShowFilteredOnly;
            IValueRetriever<float> xRetriever = vm.ColumnX.GetFloatValueRetriever();
            IValueRetriever<float> yRetriever = vm.ColumnY.GetFloatValueRetriever();

            double rangeYMin = this.RangeY.Min;
            double rangeYMax = this.RangeY.Max;
            double rangeXMin = this.RangeX.Min;
            double rangeXMax = this.RangeX.Max;
            WriteableBitmap image = BitmapFactory.New(width, height);

            // Pixels per data unit, for example a height of 400 over a Y range of 0 to 200 gives
            // 2.
            double scaleY = height / (rangeYMax - rangeYMin);
            double scaleX = width / (rangeXMax - rangeXMin);

            // Returning here, before the clip is pushed, keeps the final Pop balanced with
            // PushClip.
            if (scaleY == 0 || scaleX == 0)
                return;

            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));

            // Cleared first so Locations lists only markers drawn in this pass.
            this.Locations.Clear();
            Rectangle imageRectangle = new Rectangle(0, 0, width, height);
            // Excluded rows go first so passing rows drawn later cover them; they get no outline
            // colour.
            if (!showFilteredOnly)
            {
                Color excludedColor = Colors.LightGray;
                foreach (RowVM row in vm.Table.Collection.Where(s => !s.PassedFilter))
                {
                    float x, y;
                    if (!GetValue(xRetriever, yRetriever, row, out x, out y))
                        continue;

                    Point p = GetPoint(x, y, rangeYMin, rangeYMax, rangeXMin, rangeXMax, scaleX, scaleY);
                    // A 10x10 box centered on the point; a point at (3,3) gives a box from (-2,-2)
                    // that still overlaps the image and is drawn clipped, while boxes wholly
                    // outside are skipped and not recorded.
                    Rectangle rect = new Rectangle(p.X - 5, p.Y - 5, 10, 10);
                    if (!rect.IntersectsWith(imageRectangle))
                        continue;
                    DrawDataPoint(image, rect, excludedColor, null, GetShape(row, shapeManager));
                    Locations.Add(new Tuple<RowVM, Rectangle, Point>(row, rect, p));
                }
            }

            foreach (RowVM row in vm.Table.Collection.Where(s => s.PassedFilter))
            {
                float x, y;
                if (!GetValue(xRetriever, yRetriever, row, out x, out y))
                    continue;

                Point p = GetPoint(x, y, rangeYMin, rangeYMax, rangeXMin, rangeXMax, scaleX, scaleY);
                Rectangle rect = new Rectangle(p.X - 5, p.Y - 5, 10, 10);
                if (!rect.IntersectsWith(imageRectangle))
                    continue;

                // RoyalBlue is used only when no color manager is set; otherwise the manager picks
                // the color per row.
                Color color = Colors.RoyalBlue;
                if (colorManager != null)
                    color = colorManager.GetColor(row);
                DrawDataPoint(image, rect, color, GraphControl<RowVM>.Black, GetShape(row, shapeManager));
                Locations.Add(new Tuple<RowVM, Rectangle, Point>(row, rect, p));
            }

            //draw highlights on selected rows
            foreach (RowVM row in vm.Table.Collection.Where(s => s.IsSelected))
            {
                float x, y;
                if (GetValue(xRetriever, yRetriever, row, out x, out y) == false)
                    continue;

                Point p = GetPoint(x, y, rangeYMin, rangeYMax, rangeXMin, rangeXMax, scaleX, scaleY);
                Rectangle rect = new Rectangle(p.X - 5, p.Y - 5, 10, 10);
                if (!rect.IntersectsWith(imageRectangle))
                    continue;

                DrawSelectionPoint(image, p);
            }

            // The bitmap is frozen once all drawing is done, which makes it read-only before it is
            // handed to the drawing context.
            image.Freeze();
            drawingContext.DrawImage(image, new Rect(0, 0, width, height));
            drawingContext.Pop();
        }

        private GraphShape GetShape(RowVM row, ShapeManagerVM shapeManager)
        {
            if (shapeManager != null)
                return shapeManager.GetShape(row);
            return GraphShape.Circle;
        }

        /// <summary>
        /// Returns true only when both values are real numbers. If the X lookup fails, the Y lookup
        /// is never attempted, so both outputs are set to NaN here to give y a value and reject the
        /// row.
        /// </summary>
        private bool GetValue(IValueRetriever<float> xRetriever, IValueRetriever<float> yRetriever, RowVM row, out float x, out float y)
        {
            if (xRetriever.TryGetValue(row, out x) == false ||
                yRetriever.TryGetValue(row, out y) == false)
            {
                x = float.NaN;
                y = float.NaN;
            }
            return !float.IsNaN(x) && !float.IsNaN(y);
        }

        /// <summary>
        /// With Control or Shift held, a click toggles the item's membership in the selection and
        /// scrolls the table only when adding; a plain click replaces the selection with the item
        /// and scrolls to it.
        /// </summary>
        protected override void OnItemClicked(RowVM item)
        {
            ScatterPlotVM vm = DataContext as ScatterPlotVM;
            if (vm != null && vm.Table != null && item != null)
            {
                if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
                {
                    if (item.IsSelected == true)
                    {
                        vm.Table.Collection.SetSelection(vm.Table.Collection.SelectedRows.Where(r => r != item).ToList());
                    }
                    else
                    {
                        List<RowVM> newSelectedRows = vm.Table.Collection.SelectedRows.ToList();
                        newSelectedRows.Add(item);
                        vm.Table.Collection.SetSelection(newSelectedRows);
                        vm.Table.ScrollToRow(item);
                    }
                }
                else
                {
                    vm.Table.Collection.SetSelection(item);
                    vm.Table.ScrollToSelection();
                }
            }
        }

        /// <summary>
        /// The tooltip holds one ID entry, taken from the "Alternate Sample Name" column through
        /// Table.GetRow when that yields a non-empty string, and otherwise from the row's own ID.
        /// </summary>
        protected override List<KeyValuePair<string, string>> GetTooltipInfo(object data)
        {
            List<KeyValuePair<string, string>> dict = new List<KeyValuePair<string, string>>();
            RowVM row = data as RowVM;
            if (row == null)
                return dict;

            ScatterPlotVM vm = DataContext as ScatterPlotVM;
            var altIDRetrievers = vm.Table.CurrentColumns.Where(c => c.ColumnName.Equals("Alternate Sample Name")).Select(s => s.GetStringValueRetriever()).ToList();
            var altID = vm.Table.GetRow(row, altIDRetrievers);
            string id = row.ID;
            if (string.IsNullOrEmpty(altID) == false)
                id = altID;
            dict.Add(new KeyValuePair<string, string>("ID:", id));
            return dict;
        }

        /// <summary>
        /// With Control or Shift held, the lasso is merged with the existing selection through a
        /// HashSet, so rows picked twice appear once; otherwise the lasso replaces the selection.
        /// The table scrolls to the selection in both cases.
        /// </summary>
        protected override void OnLassoCompleted(List<RowVM> lassoItems)
        {
            ScatterPlotVM vm = DataContext as ScatterPlotVM;
            if (vm != null && vm.Table != null)
            {
                if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
                {
                    HashSet<RowVM> points = new HashSet<RowVM>();
                    foreach (RowVM row in vm.Table.Collection.SelectedRows)
                        points.Add(row);
                    foreach (RowVM row in lassoItems)
                        points.Add(row);

                    vm.Table.Collection.SetSelection(points);
                }
                else
                {
                    vm.Table.Collection.SetSelection(lassoItems);
                }
                vm.Table.ScrollToSelection();
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            ScatterPlotVM vm = DataContext as ScatterPlotVM;
            // The menu opens only when rows are selected; the event is marked handled, yet the
            // base handler still runs.
            if (vm != null && vm.Table != null && vm.Table.Collection.SelectionCount > 0)
            {
                e.Handled = true;

                ScatterPlotContextMenu menu = new ScatterPlotContextMenu(vm.Table);
                menu.Closed += new RoutedEventHandler(menu_Closed);
                menu.PlacementTarget = this;
                menu.IsOpen = true;
                this.InvalidateVisual();
            }
            base.OnMouseRightButtonDown(e);
        }

        void menu_Closed(object sender, RoutedEventArgs e)
        {
            ScatterPlotContextMenu menu = sender as ScatterPlotContextMenu;
            if (menu != null)
            {
                // Removing the handler drops the menu's reference to this control; a new delegate
                // for the same method and target compares equal, so the removal matches the one
                // added.
                menu.Closed -= new RoutedEventHandler(menu_Closed);
                this.InvalidateVisual();
            }
        }
    }
}
