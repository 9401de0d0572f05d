/*
 * Renders the cluster graph. Each sample is plotted at its log ratio and strength into a reused
 * WriteableBitmap, and the cluster models are then drawn over it as smooth vector ellipses.
 * Filtered-out samples are drawn first in light gray with no border, passing samples go above them
 * with a black border, and selection markers go on top. Every point that is drawn is recorded in
 * Locations with its bounds and centre. Clicks and lassos update the sample table's selection,
 * with Control or Shift adding to it. A right click while samples are selected opens the
 * call-editing context menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using Color = System.Windows.Media.Color;
using Point = System.Drawing.Point;
using Pen = System.Windows.Media.Pen;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.ClusterGraph
{
	public class ClusterGraphControl : GraphControl<SNPRawDataVM>
	{
		/// <summary>
		/// Two bitmaps take turns. A bitmap whose size matches is cleared and reused; otherwise a
		/// new one replaces the slot named by _useCachedBitmap1, and the flag flips. For example, a
		/// first render at 300x200 fills slot 1. A resize to 400x200 fills slot 2. Going back to
		/// 300x200 then reuses slot 1 instead of allocating.
		/// </summary>
		private WriteableBitmap _cachedBitmap1 = BitmapFactory.New(1, 1);
		private WriteableBitmap _cachedBitmap2 = BitmapFactory.New(1, 1);
		private bool _useCachedBitmap1 = true;

		protected override void OnRender(DrawingContext drawingContext)
		{
			ClusterGraphVM data = DataContext as ClusterGraphVM;

			if (data == null || data.SampleTable == null || data.SNPSummaryTable == null || data.ShapePicker == null || data.ColorPicker == null)
			{
				return;
			}

			bool showFilteredOnly = data.SampleTable.ShowFilteredOnly;
			ShapeManagerVM shapeManager = data.ShapePicker.ShapeManager;
			ColorManagerVM colorManager = data.ColorPicker.ColorManager;

			SNPDataCollection dataCollection = data.DataCollection;

			var clusterGenotypes = data.ClusterModelsVM.GetCurrentGenotypes();
			var renderSize = RenderSize;
			int width = (int)renderSize.Width;
			int height = (int)renderSize.Height;

			if (dataCollection == null || renderSize.IsEmpty || width <= 0 || height <= 0)
			{
				return;
			}

			var minY = RangeY.Min;
			var maxY = RangeY.Max;
			var minX = RangeX.Min;
			var maxX = RangeX.Max;

			WriteableBitmap cachedBitmap;
			if (_cachedBitmap1.PixelWidth == width && _cachedBitmap1.PixelHeight == height)
			{
				cachedBitmap = _cachedBitmap1;
				cachedBitmap.Clear();
			}
			else if (_cachedBitmap2.PixelWidth == width && _cachedBitmap2.PixelHeight == height)
			{
				cachedBitmap = _cachedBitmap2;
				cachedBitmap.Clear();
			}
			else if (_useCachedBitmap1)
			{
				_cachedBitmap1 = BitmapFactory.New(width, height);
				cachedBitmap = _cachedBitmap1;
				_useCachedBitmap1 = false;
			}
			else
			{
				_cachedBitmap2 = BitmapFactory.New(width, height);
				cachedBitmap = _cachedBitmap2;
				_useCachedBitmap1 = true;
			}

			// The scales are pixels per data unit: a height of 200 with a Y range of 0 to 4 gives
			// 50 pixels per unit.
			var yScale = height / (maxY - minY);
			var xScale = width / (maxX - minX);

			// A zero range gives an infinite scale, an infinite range gives zero, and NaN ranges
			// give NaN. All of these stop rendering before anything is drawn.
			if (yScale == 0 || xScale == 0)
			{
				return;
			}

			if (double.IsNaN(yScale) || double.IsNaN(xScale) || double.IsInfinity(yScale) || double.IsInfinity(xScale))
			{
				return;
			}

			// The clip keeps points and ellipses that reach past the edges inside the control; the
			// Pop at the end must match it.
			drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, width, height)));

			// Locations is rebuilt on every render, so it holds only the points drawn in this
			// pass.
			Locations.Clear();

			// Used to check for sample bounds validity before drawing
			Rectangle renderArea = new Rectangle(0, 0, width, height);

			// Failed samples are drawn first and only when not all of them are hidden, so passing
			// samples paint over them.
			if (!showFilteredOnly)
			{
				foreach (var sampleData in dataCollection.Where(s => !s.Row.PassedFilter))
				{
					Point pt = GetPoint(sampleData.Data.LogRatio, sampleData.Data.Strength, minY, maxY, minX, maxX, xScale, yScale);
					DrawSampleDataPoint(cachedBitmap, renderArea, sampleData, null, pt, shapeManager, colorManager);
				}
			}

			foreach (var sampleData in dataCollection.Where(s => s.Row.PassedFilter))
			{
				Point pt = GetPoint(sampleData.Data.LogRatio, sampleData.Data.Strength, minY, maxY, minX, maxX, xScale, yScale);
				DrawSampleDataPoint(cachedBitmap, renderArea, sampleData, Black, pt, shapeManager, colorManager);
			}

			// Selection markers use the same 10x10 bounds test but ignore PassedFilter, so a
			// selected failed sample still gets a marker while ShowFilteredOnly skips its point.
			foreach (var sampleData in dataCollection.Where(s => s.Row.IsSelected))
			{
				Point pt = GetPoint(sampleData.Data.LogRatio, sampleData.Data.Strength, minY, maxY, minX, maxX, xScale, yScale);
				var ellipseBounds = new Rectangle(pt.X - 5, pt.Y - 5, 10, 10);
				if (ellipseBounds.IntersectsWith(renderArea))
				{
					DrawSelectionPoint(cachedBitmap, pt);
				}
			}

			// The whole bitmap is drawn once, after all points; the cluster ellipses are then
			// drawn as vector geometry above it.
			drawingContext.DrawImage(cachedBitmap, new Rect(0, 0, width, height));

			// Draw the cluster models
			if (data.ClusterModelsVM.GraphModels != null)
			{
				foreach (var model in data.ClusterModelsVM.GraphModels)
				{
					DrawClusterModel(drawingContext, model, maxY, minX, xScale, yScale, clusterGenotypes, data.DataCollection.GetCalls());
				}
			}

			drawingContext.Pop();
		}

		private void DrawSampleDataPoint(WriteableBitmap bitmap, Rectangle bitmapRect, SNPRawDataVM sampleData, Color? borderColor, Point pt, ShapeManagerVM shapeManager
		, ColorManagerVM colorManager)
		{
			// The box is 10x10 and centred on the point. A box wholly outside the render area is
			// skipped and never added to Locations. For example, pt.X = -5 gives a box from -10 to
			// 0, which does not intersect the area, while pt.X = -4 gives a box that does.
			var ellipseBounds = new Rectangle(pt.X - 5, pt.Y - 5, 10, 10);
			if (!ellipseBounds.IntersectsWith(bitmapRect))
			{
				return;
			}

			Color sampleColor;

			// Failing the filter wins over the colour manager, so failed samples are always light
			// gray; black is used only when no manager exists.
			if (!sampleData.Row.PassedFilter)
			{
				sampleColor = Colors.LightGray;
			}
			else if (colorManager != null)
			{
				sampleColor = colorManager.GetColor(sampleData.Row);
			}
			else
			{
				sampleColor = Colors.Black;
			}

			GraphShape sampleShape = GraphShape.Circle;
			if (shapeManager != null)
			{
				sampleShape = shapeManager.GetShape(sampleData.Row);
			}


			DrawDataPoint(bitmap, ellipseBounds, sampleColor, borderColor, sampleShape);

			// Each entry stores the sample, its 10x10 bounds and its centre pixel.
			Locations.Add(new Tuple<SNPRawDataVM, Rectangle, Point>(sampleData, ellipseBounds, pt));
		}

		private void DrawClusterModel(DrawingContext drawingContext, ClusterModel model, double maxStrength, double minLog, double xScale, double yScale,
			string[] clusterGenotypes, string[] calls)
		{
			// The outline is sampled at 25 angles. The extra last slot repeats the first point so
			// the curve returns to its start.
			int numValues = 25;

			// Starting point.
			int pointsIndex = numValues;

			System.Windows.Point[] points = new System.Windows.Point[pointsIndex + 1];
			for (int i = 0; i <= numValues - 1; i++)
			{
				// Theta starts at -π and steps by 2π/25. The point is on an ellipse with half-axes
				// SDx and SDy, rotated by Radians around the mean. For example, with MeanX 0, SDx
				// 1 and Radians 0, theta = -π gives x = -1. The data coordinates are then mapped
				// to pixels from minLog, with Y flipped from maxStrength, matching how samples are
				// placed.
				double theta = i * 2 * Math.PI / (double)numValues - Math.PI;
				double x = model.MeanX + model.SDx * Math.Cos(theta) * Math.Cos(model.Radians) -
						   model.SDy * Math.Sin(theta) * Math.Sin(model.Radians);
				double y = model.MeanY + model.SDy * Math.Sin(theta) * Math.Cos(model.Radians) +
						   model.SDx * Math.Cos(theta) * Math.Sin(model.Radians);
				points[i] = new System.Windows.Point((x - minLog) * xScale, (maxStrength - y) * yScale);
			}

			points[pointsIndex] = points[0];
			// The ellipse colour depends on the model's genotype in the context of the current
			// cluster genotypes and sample calls.
			var ellipseColor = new SolidColorBrush(EllipseColorConverter.GetGenoTypeColor(model.GetGenotype(), clusterGenotypes, calls));
			var pen = new Pen(ellipseColor, 2);

			// Haploid models are drawn dashed, 5 units on and 3 off, to set them apart from solid
			// models.
			if (model.ModelType == ClusterType.Haploid)
			{
				pen.DashCap = PenLineCap.Flat;
				pen.StartLineCap = PenLineCap.Flat;
				pen.DashStyle = new DashStyle(new double[] { 5, 3 }, 0);
			}
			// The pen is frozen and then stored on the model along with being used to draw it.
			pen.Freeze();
			model.Pen = pen;

			DrawSmoothCurve(drawingContext, pen, points);
		}

		private void DrawSmoothCurve(DrawingContext drawingContext, Pen pen, System.Windows.Point[] points)
		{
			System.Windows.Point[] controlPoints1, controlPoints2;
			GetCurveControlPoints(points, out controlPoints1, out controlPoints2);

			PathSegmentCollection psc = new PathSegmentCollection();

			// Segment i runs from knot i to knot i+1 as a cubic Bezier with its two control
			// points. The figure is left open, but because the last knot equals the first, the
			// outline closes visually.
			for (int i = 0; i < controlPoints1.Length; i++)
			{
				psc.Add(
					new BezierSegment(
						controlPoints1[i],
						controlPoints2[i],
						points[i + 1],
						true));
			}

			var pathFigure = new PathFigure(points[0], psc, false);
			PathGeometry pg = new PathGeometry(new[] { pathFigure });
			drawingContext.DrawGeometry(null, pen, pg);
		}

		/// <summary>
		/// Computes control points for a smooth Bezier spline through the knots. The first control
		/// points come from a tridiagonal system, solved separately for X and Y, that matches first
		/// and second derivatives at the interior knots. Each second control point is then derived
		/// from the neighbouring first control point.
		/// </summary>
		private static void GetCurveControlPoints(System.Windows.Point[] knots, out System.Windows.Point[] firstControlPoints, out System.Windows.Point[] secondControlPoints)
		{
			if (knots == null)
			{
				throw new ArgumentNullException("knots");
			}
			int numSegments = knots.Length - 1;

			if (numSegments < 1)
			{
				throw new ArgumentException("At least two knot points required", "knots");
			}
			// With two knots, the control points fall at the thirds of the segment, which gives a
			// straight line. For example, (0,0) to (3,0) gives (1,0) and (2,0).
			if (numSegments == 1)
			{
				// Special case - only two knot points
				firstControlPoints = new System.Windows.Point[1];
				firstControlPoints[0].X = (2 * knots[0].X + knots[1].X) / 3.0;
				firstControlPoints[0].Y = (2 * knots[0].Y + knots[1].Y) / 3.0;

				secondControlPoints = new System.Windows.Point[1];
				secondControlPoints[0].X = 2 * firstControlPoints[0].X - knots[0].X;
				secondControlPoints[0].Y = 2 * firstControlPoints[0].Y - knots[0].Y;
				return;
			}

			// Calculate first control points
			double[] rhs = new double[numSegments];

			// Interior points
			for (int i = 1; i < numSegments - 1; i++)
			{
				rhs[i] = 4 * knots[i].X + 2 * knots[i + 1].X;
			}

			// First segment
			rhs[0] = knots[0].X + 2 * knots[1].X;
			// Last segment
			rhs[numSegments - 1] = (8 * knots[numSegments - 1].X + knots[numSegments].X) / 2.0;

			double[] x = GetFirstControlPoints(rhs);

			// Interior points
			for (int i = 1; i < numSegments - 1; i++)
			{
				rhs[i] = 4 * knots[i].Y + 2 * knots[i + 1].Y;
			}

			// First segment
			rhs[0] = knots[0].Y + 2 * knots[1].Y;
			// Last segment
			rhs[numSegments - 1] = (8 * knots[numSegments - 1].Y + knots[numSegments].Y) / 2.0;

			double[] y = GetFirstControlPoints(rhs);

			firstControlPoints = new System.Windows.Point[numSegments];
			secondControlPoints = new System.Windows.Point[numSegments];

			for (int i = 0; i < numSegments; i++)
			{
				firstControlPoints[i] = new System.Windows.Point(x[i], y[i]);

				if (i < numSegments - 1)
				{
					// The next segment's first control point is mirrored about the shared knot,
					// which keeps the tangent continuous there.
					secondControlPoints[i] = new System.Windows.Point(2 * knots[i + 1].X - x[i + 1], 2 * knots[i + 1].Y - y[i + 1]);
				}
				else
				{
					// The last segment's second control point is the midpoint between the final
					// knot and that segment's first control point.
					secondControlPoints[i] = new System.Windows.Point((knots[numSegments].X + x[numSegments - 1]) / 2.0,
						(knots[numSegments].Y + y[numSegments - 1]) / 2.0);
				}
			}
		}

		/// <summary>
		/// Solves the tridiagonal system with diagonal 2, 4, …, 4, 3.5 and ones off the diagonal,
		/// using forward elimination and back substitution. tmp[i] holds the reciprocal of the
		/// previous pivot. For example, rhs [4, 9] gives x0 = 2, a pivot of 3, x1 = 7/3, and
		/// finally x0 = 5/6.
		/// </summary>
		private static double[] GetFirstControlPoints(double[] rhs)
		{
			int n = rhs.Length;
			double[] x = new double[n]; // Solution vector.
			double[] tmp = new double[n]; // Temp workspace.

			double b = 2.0;
			x[0] = rhs[0] / b;
			for (int i = 1; i < n; i++) // Decomposition and forward substitution.
			{
				tmp[i] = 1 / b;
				b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
				x[i] = (rhs[i] - x[i - 1]) / b;
			}
			for (int i = 1; i < n; i++)
			{
				x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.
			}

			return x;
		}

		/// <summary>
		/// The tooltip ID is the value of the "Alternate Sample Name" column when that value is
		/// non-empty, and the row ID otherwise. The call is always added.
		/// </summary>
		protected override List<KeyValuePair<string, string>> GetTooltipInfo(object data)
		{
			List<KeyValuePair<string, string>> tooltipParameters = new List<KeyValuePair<string, string>>();

			if (!(data is SNPRawDataVM d))
			{
				return tooltipParameters;
			}

			var clusterGraphVM = DataContext as ClusterGraphVM;

			// Sample name
			string alternateId = clusterGraphVM.SampleTable.GetRow(d.Row, clusterGraphVM.SampleTable.CurrentColumns.Where(c => c.ColumnName.Equals("Alternate Sample Name")).Select(s => s.GetStringValueRetriever()).ToList());
			string tooltipId = d.Row.ID;
			if (!string.IsNullOrEmpty(alternateId))
			{
				tooltipId = alternateId;
			}

			tooltipParameters.Add(new KeyValuePair<string, string>("ID:", tooltipId));
			tooltipParameters.Add(new KeyValuePair<string, string>("Call:", d.Data.Call));

			return tooltipParameters;
		}

		/// <summary>
		/// With Control or Shift pressed, a click toggles the row in the selection and scrolls only
		/// to rows it adds. A plain click selects just that row.
		/// </summary>
		protected override void OnItemClicked(SNPRawDataVM item)
		{
			ClusterGraphVM main = DataContext as ClusterGraphVM;
			if (main != null && main.SampleTable != null && item != null)
			{
				if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
				{
					if (item.Row.IsSelected)
					{
						main.SampleTable.Collection.SetSelection(main.SampleTable.Collection.SelectedRows.Where(r => r != item.Row).ToList());
					}
					else
					{
						List<RowVM> selection = main.SampleTable.Collection.SelectedRows.ToList();
						selection.Add(item.Row);
						main.SampleTable.Collection.SetSelection(selection);
						main.SampleTable.ScrollToRow(item.Row);
					}
				}
				else
				{
					main.SampleTable.Collection.SetSelection(item.Row);
					main.SampleTable.ScrollToSelection();
				}
			}
		}

		/// <summary>
		/// With Control or Shift pressed, the lasso is merged into the existing selection through a
		/// HashSet, so rows already selected are not added twice. Otherwise the lasso replaces the
		/// selection.
		/// </summary>
		protected override void OnLassoCompleted(List<SNPRawDataVM> lassoItems)
		{
			ClusterGraphVM main = DataContext as ClusterGraphVM;
			if (main != null && main.SampleTable != null)
			{
				var tableRows = lassoItems.Select(l => l.Row).ToArray();
				if (ResourcesUtils.IsControlPressed || ResourcesUtils.IsShiftPressed)
				{
					HashSet<RowVM> newSelection = new HashSet<RowVM>();
					foreach (var r in main.SampleTable.Collection.SelectedRows)
					{
						newSelection.Add(r);
					}
					foreach (var r in tableRows)
					{
						newSelection.Add(r);
					}
					main.SampleTable.Collection.SetSelection(newSelection);
				}
				else
				{
					main.SampleTable.Collection.SetSelection(tableRows);
				}

				main.SampleTable.ScrollToSelection();
			}
		}

		/// <summary>
		/// The menu opens only if at least one sample is selected. The event is marked handled, but
		/// the base handler still runs.
		/// </summary>
		protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			ClusterGraphVM graphVM = DataContext as ClusterGraphVM;

			if (graphVM != null && graphVM.SampleTable != null && graphVM.DataCollection != null &&
				graphVM.DataCollection.Count > 0)
			{
				if (graphVM.DataCollection.Any(d => d.Row != null && d.Row.IsSelected))
				{
					e.Handled = true;
					var contextMenu = new ClusterGraphContextMenu(graphVM);
					contextMenu.Closed += menu_Closed;
					contextMenu.PlacementTarget = this;
					contextMenu.IsOpen = true;
					this.InvalidateVisual();
				}
			}

			base.OnMouseRightButtonDown(e);
		}

		/// <summary>
		/// Unhooking Closed releases the control's handler from the menu; the redraw runs after the
		/// menu is gone.
		/// </summary>
		private void menu_Closed(object sender, RoutedEventArgs e)
		{
			var contextMenu = sender as ClusterGraphContextMenu;
			if (contextMenu != null)
			{
				contextMenu.Closed -= menu_Closed;
				this.InvalidateVisual();
			}
		}
	}
}
