/*
 * Draws a copy-number scatter plot with barcodes along the x axis and numeric values on the y
 * axis, with axis labels, a title and threshold lines. Rendering builds tick sources and a scale
 * layout, maps the bound graph points into the graph area, and draws them through the plot
 * renderer. Rendered point positions are kept in a list, replaced through SetPointsRendered, and
 * used for hit testing by the tooltip on mouse move, by single clicks and by lasso selection. Both
 * selection paths raise PointsSelected with the matching graph points. Changes to barcodes, ticks,
 * axis labels or the y range recompute the minimum size the control needs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.CNPlot.Rendering;
using AGATHA_ResultViews.CNPlot.Settings;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.CommonEventArgs;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Thresholds;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNPlot : ThresholdSetterControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(CNPlot),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Changing barcodes alters the x tick labels, so the callback recomputes size constraints
        /// as well as re-rendering.
        /// </summary>
        public static readonly DependencyProperty BarcodesProperty =
            DependencyProperty.Register(
                nameof(Barcodes),
                typeof(IEnumerable<string>),
                typeof(CNPlot),
                new FrameworkPropertyMetadata(
                    Enumerable.Empty<string>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    BarcodesPropertyChangedCallback));

        public static readonly DependencyProperty ValueTicksProperty =
            DependencyProperty.Register(
                nameof(ValueTicks),
                typeof(IEnumerable<double>),
                typeof(CNPlot),
                new FrameworkPropertyMetadata(
                    Enumerable.Empty<double>(),
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    ValueTicksPropertyChangedCallback));

        /// <summary>
        /// Custom numeric format for y tick labels; the default turns 1.23456 into "1.235" and 0.5
        /// into "0.5".
        /// </summary>
        public static readonly DependencyProperty ValueLabelFormatProperty =
            DependencyProperty.Register(
                nameof(ValueLabelFormat),
                typeof(string),
                typeof(CNPlot),
                new FrameworkPropertyMetadata("#0.###"));

        /// <summary>
        /// The default is a single empty points source held by the property metadata and shared by
        /// every plot until Points is set.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register(
                nameof(Points),
                typeof(IGraphPointsSource),
                typeof(CNPlot),
                new FrameworkPropertyMetadata(new DefaultPointsSource(), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty XAxisLabelProperty =
            DependencyProperty.Register(
                nameof(XAxisLabel),
                typeof(string),
                typeof(CNPlot),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender,
                    XAxisLabelPropertyChangedCallback));

        public static readonly DependencyProperty YAxisLabelProperty =
            DependencyProperty.Register(
                nameof(YAxisLabel),
                typeof(string),
                typeof(CNPlot),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender,
                    YAxisLabelPropertyChangedCallback));
        
        private readonly CNPlotRenderer _cnPlotRenderer;
        private readonly ScaleSettings _scaleSettings;
        /// <summary>
        /// Screen positions from the last render; Find, click selection and lasso selection all
        /// read from this list, so their results follow whatever SetPointsRendered last stored.
        /// </summary>
        private readonly List<PointRenderModel> _renderedPoints;
        private readonly LassoSelectionExtension _lassoSelectionExtension;
        private SizeConstraints _sizeConstraints;
        private SizeConstraintsUpdater _sizeConstraintsUpdater;
        private TooltipControl _tooltipControl;

        public IEnumerable<string> Barcodes
        {
            get => (IEnumerable<string>)GetValue(BarcodesProperty);
            set => SetValue(BarcodesProperty, value);
        }

        public IEnumerable<double> ValueTicks
        {
            get => (IEnumerable<double>)GetValue(ValueTicksProperty);
            set => SetValue(ValueTicksProperty, value);
        }

        public string ValueLabelFormat
        {
            get => (string)GetValue(ValueLabelFormatProperty);
            set => SetValue(ValueLabelFormatProperty, value);
        }

        public IGraphPointsSource Points
        {
            get => (IGraphPointsSource)GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public string XAxisLabel
        {
            get => (string)GetValue(XAxisLabelProperty);
            set => SetValue(XAxisLabelProperty, value);
        }

        public string YAxisLabel
        {
            get => (string)GetValue(YAxisLabelProperty);
            set => SetValue(YAxisLabelProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public event EventHandler<PointsSelectionEventArgs> PointsSelected;

        protected virtual void OnPointsSelected(PointsSelectionEventArgs e)
        {
            PointsSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Size constraint changes are pushed straight into MinHeight and MinWidth, and lasso and
        /// click events from the selection extension are turned into PointsSelected events.
        /// </summary>
        public CNPlot()
        {
            _sizeConstraints = new SizeConstraints();
            _sizeConstraintsUpdater = new SizeConstraintsUpdater(_sizeConstraints);
            _sizeConstraints.Changed += SizeConstraintsOnChanged;
            _renderedPoints = new List<PointRenderModel>();
            // Border and background are inherited properties without render callbacks here, so
            // value-change listeners are attached to redraw when they change.
            EnableUpdateOnChange(BorderBrushProperty);
            EnableUpdateOnChange(BorderThicknessProperty);
            EnableUpdateOnChange(BackgroundProperty);

            _scaleSettings = new ScaleSettings();
            _cnPlotRenderer = new CNPlotRenderer(new CNPlotControlInfo(this), new CNPlotPointsRendererFactory(this));
            _lassoSelectionExtension = new LassoSelectionExtension(this);
            _lassoSelectionExtension.LassoCompleted += LassoSelectionExtensionOnLassoCompleted;
            _lassoSelectionExtension.PointClicked += LassoSelectionExtensionOnPointClicked;

            _tooltipControl = new TooltipControl()
            {
                PlacementTarget = this
            };

            ToolTip = _tooltipControl;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _tooltipControl.IsOpen = false;

            base.OnMouseLeave(e);
        }


        /// <summary>
        /// The tooltip is closed while its content and offsets are reset, and reopened only when a
        /// point is under the cursor, so it stays hidden over empty space.
        /// </summary>
        protected void OnItemOver(GraphPoint? item, Point position)
        {
            _tooltipControl.IsOpen = false;
            _tooltipControl.Update(GetTooltipInfo(item));
            _tooltipControl.HorizontalOffset = 0;
            _tooltipControl.VerticalOffset = 0;
            _tooltipControl.IsOpen = item != null;

        }

        /// <summary>
        /// Expects the point's Tag to hold a CNCallsData whose own Tag is a RowVM; any other tag
        /// makes the casts throw. An absent point yields an empty list, otherwise a single ID
        /// entry.
        /// </summary>
        protected virtual List<KeyValuePair<string, string>> GetTooltipInfo(GraphPoint? point)
        {
            if (!point.HasValue)
            {
                return new List<KeyValuePair<string, string>>();
            }

            var calls = (CNCallsData)point.Value.Tag;
            var row = (RowVM)calls.Tag;

            return EnumerableExtensions.MakeEnumerable(
                new KeyValuePair<string, string>("ID:", row.ID)).ToList();
        }

        /// <summary>
        /// Returns the graph point nearest to the given position within the hit box used by
        /// GetClosest, or null when none is near enough.
        /// </summary>
        public GraphPoint? Find(Point p)
        {
            var closest = GetClosest(_renderedPoints, p);
            
            if (closest != null)
            {
                return GetGraphPoint(closest.Value);
            }

            return null;
        }

        private void SizeConstraintsOnChanged(object sender, EventArgs eventArgs)
        {
            var s = (SizeConstraints)sender;
            MinHeight = s.MinHeight;
            MinWidth = s.MinWidth;
        }

        private void LassoSelectionExtensionOnPointClicked(object sender, PointClickedEventArgs args)
        {
            PointRenderModel? closest = GetClosest(_renderedPoints, args.Location);
            if (closest != null)
            {
                var selectedPoints = EnumerableExtensions.MakeEnumerable(GetGraphPoint(closest.Value));
                // The second argument is true when Ctrl or Shift is held during the click.
                OnPointsSelected(new PointsSelectionEventArgs(selectedPoints, args.ControlPressed || args.ShiftPressed));
            }
        }

        /// <summary>
        /// Only points inside a 10 by 10 box centred on the location are candidates, i.e. at most 5
        /// pixels away on each axis. Among those, points within 0.001 of the smallest distance
        /// count as tied, and ordering by IsSelected puts unselected points first. For example, an
        /// unselected and a selected point stacked at the same spot return the unselected one. The
        /// query is deferred and evaluated again by Any, Min and the final search.
        /// </summary>
        private static PointRenderModel? GetClosest(IEnumerable<PointRenderModel> renderedPoints, Point location)
        {
            var locationRect = new Rect(location.X - 5, location.Y - 5, 10, 10);

            var distances = from point in renderedPoints
                            where locationRect.Contains(point.Location.X, point.Location.Y)
                            let p = new { Point = point, Distance = point.Location.DistanceTo(location) }
                            select p;

            if (!distances.Any())
            {
                return null;
            }

            double minDistance = distances.Min(i => i.Distance);
            return (from p in distances
                    where Math.Abs(p.Distance - minDistance) < 0.001
                    orderby p.Point.IsSelected
                    select p.Point
                ).First();
        }

        private void LassoSelectionExtensionOnLassoCompleted(object sender, LassoSelectionEventArgs args)
        {
            // Deferred query over the rendered-points list, so it reflects the list as it stands
            // when a handler enumerates the selection.
            var selectedPoints = _renderedPoints
                .Where((PointRenderModel renderModel) => IsPointWithinSelectedRegion(renderModel, args))
                .Select(GetGraphPoint);
            OnPointsSelected(new PointsSelectionEventArgs(selectedPoints, args.IsControlPressed || args.IsShiftPressed));
        }

        private static bool IsPointWithinSelectedRegion(PointRenderModel renderModel, LassoSelectionEventArgs args)
        {
            return args.IsSelected(renderModel.Location.X, renderModel.Location.Y);
        }

        /// <summary>
        /// Rendered models are expected to carry their source GraphPoint in Tag; anything else
        /// throws on the cast.
        /// </summary>
        private static GraphPoint GetGraphPoint(PointRenderModel renderModel)
        {
            return (GraphPoint)renderModel.Tag;
        }

        /// <summary>
        /// Value-change handlers are attached on Loaded and removed on Unloaded, so the descriptor
        /// does not keep a reference to the control while it is off the visual tree. Removing
        /// before adding on Loaded keeps a control that is loaded several times from subscribing
        /// more than once.
        /// </summary>
        private void EnableUpdateOnChange(DependencyProperty dependencyProperty)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(dependencyProperty, typeof (Control));
            EventHandler handler = (sender, args) =>
            {
                InvalidateVisual();
            };
            Loaded += (sender, args) =>
            {
                descriptor?.RemoveValueChanged(this, handler);
                descriptor?.AddValueChanged(this, handler);
            };
            Unloaded += (sender, args) => descriptor?.RemoveValueChanged(this, handler);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var mousePosition = e.GetPosition((IInputElement)this);
            // Subtracting the graph area's top-left corner puts the mouse position in the same
            // frame that Find compares the rendered point locations against.
            if (_lassoSelectionExtension.SelectionArea != null)
            {
                mousePosition.Offset(-_lassoSelectionExtension.SelectionArea.Value.Left, -_lassoSelectionExtension.SelectionArea.Value.Top);
            }

            var pointUnderMouse = Find(mousePosition);
            OnItemOver(pointUnderMouse, mousePosition);
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Steps run in order: ticks, scale layout, lasso area, scale factors, points, drawing,
        /// threshold margins. The lasso extension receives the new graph area before any later
        /// mouse event uses it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var hTicksSource = CreateHTicksSource();
            var vTicksSource = CreateVTicksSource();

            var drawingContextAdapter = new DrawingContextAdapter(drawingContext);
            var scaleRenderModel = CreateScaleRenderModel(new Rect(RenderSize), hTicksSource, vTicksSource);
            _lassoSelectionExtension.SelectionArea = scaleRenderModel.GraphArea;

            // Scale factors are pixels per data unit; e.g. a 400-pixel-wide graph area over an x
            // range of length 4 gives 100 pixels per barcode step.
            var xScaleFactor = scaleRenderModel.GraphArea.Width / hTicksSource.ValuesRange.Length;
            var yScaleFactor = scaleRenderModel.GraphArea.Height / vTicksSource.ValuesRange.Length;
            var renderModelsSource = CreateRenderPoints(xScaleFactor, yScaleFactor, scaleRenderModel, this.Points);

            _cnPlotRenderer.Render(drawingContextAdapter, scaleRenderModel, renderModelsSource);

            // Threshold lines are confined to the graph area; the right margin is what remains
            // after the left margin and graph width, e.g. width 500, left 60 and graph width 400
            // leave a right margin of 40.
            ThresholdLineMargins = new Thickness(scaleRenderModel.GraphArea.Left,
                scaleRenderModel.GraphArea.Top,
                ActualWidth
                -scaleRenderModel.GraphArea.Width
                -scaleRenderModel.GraphArea.Left,
                ActualHeight 
                -scaleRenderModel.GraphArea.Height
                -scaleRenderModel.GraphArea.Top);
        }

        /// <summary>
        /// Points are first translated and then scaled by the pixel factors before being turned
        /// into render models clipped to the graph area.
        /// </summary>
        internal static PointRenderModelsSource CreateRenderPoints(double xScaleFactor, double yScaleFactor, ScaleRenderModel scaleRenderModel, IGraphPointsSource pointsSource)
        {
            var translatedPoints = new TranslatedPointsSource(pointsSource);
            var scaledPoints = new ScaledPointsSource(translatedPoints, xScaleFactor, yScaleFactor);

            return new PointRenderModelsSource(
                scaledPoints,
                scaleRenderModel.GraphArea,
                10);
        }

        private NumericTicksSource CreateVTicksSource()
        {
            // RangeY comes from the base control, and its changes are handled in OnPropertyChanged
            // rather than by a callback here.
            return new NumericTicksSource(RangeY, ValueTicks, FormatValueLabel);
        }

        private BarcodesTicksSource CreateHTicksSource()
        {
            return new BarcodesTicksSource(Barcodes);
        }

        private ScaleRenderModel CreateScaleRenderModel(Rect viewPort, ITicksSource hTicks, ITicksSource vTicks)
        {
            var scale = new ScaleModel(vTicks, hTicks, viewPort, _scaleSettings, XAxisLabel, YAxisLabel, Title);
            var builder = new ScaleRenderModelBuilder();
            return builder.Build(scale);
        }

        /// <summary>
        /// Replaces the whole hit-test list rather than appending, so points from an earlier render
        /// are not matched after a redraw.
        /// </summary>
        public void SetPointsRendered(IEnumerable<PointRenderModel> points)
        {
            _renderedPoints.Clear();
            _renderedPoints.AddRange(points);
        }

        private string FormatValueLabel(double value)
        {
            return value.ToString(ValueLabelFormat);
        }

        /// <summary>
        /// The scale model is built with an empty viewport because only the space that the labels,
        /// ticks and title need is measured here, not an actual layout.
        /// </summary>
        private void UpdateSizeConstraints()
        {
            _sizeConstraintsUpdater.UpdateSizeConstraints(
                new ScaleModel(CreateVTicksSource(), CreateHTicksSource(), Rect.Empty, _scaleSettings, XAxisLabel, YAxisLabel, Title));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == RangeYProperty)
            {
                UpdateSizeConstraints();
            }
        }

        private static void BarcodesPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((CNPlot)sender).UpdateSizeConstraints();
        }

        private static void ValueTicksPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((CNPlot)sender).UpdateSizeConstraints();
        }

        private static void XAxisLabelPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((CNPlot)sender).UpdateSizeConstraints();
        }

        private static void YAxisLabelPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((CNPlot)sender).UpdateSizeConstraints();
        }

        /// <summary>
        /// Empty placeholder source with empty ranges, used as the default for Points so rendering
        /// has a non-null source to read.
        /// </summary>
        private class DefaultPointsSource : IGraphPointsSource
        {
            private readonly IEnumerable<GraphPoint> _points;

            public DefaultPointsSource()
            {
                _points = Enumerable.Empty<GraphPoint>();
                RangeX = GraphRange.Empty;
                RangeY = GraphRange.Empty;
            }

            public GraphRange RangeX { get; }

            public GraphRange RangeY { get; }

            public IEnumerator<GraphPoint> GetEnumerator()
            {
                return this._points.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
