/*
 * Holds the scatter plot's state: its two axis columns, float retrievers cached from them, and
 * axis ranges fitted to the data. The constructor and column changes rebuild the retrievers before
 * recomputing the ranges, because the range scan reads them; both steps are done only while the
 * graph is valid. IsRowValid is given to the shape and color pickers so they only consider rows
 * that can be plotted. Changes to the selection, the collection or the columns increment
 * RefreshFlag.
 */
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using DataAccess;
using DataAccess.Services;
using System;
using System.Windows;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Thresholds;

namespace AGATHA_ResultViews.ScatterPlot
{
    public class ScatterPlotVM : ThresholdGraphTabVM
    {
        /// <summary>
        /// Null until the graph is valid; while null, IsRowValid rejects every row and the
        /// auto-scale falls back to default ranges.
        /// </summary>
        private IValueRetriever<float> _xRetriever;
        private IValueRetriever<float> _yRetriever;
        private readonly IDialogService _dialogService;

        //Chart Properties
        public string Title
        {
            get
            {
                // Reads as "Y vs X", and is empty until both columns are set.
                if (this.ColumnX == null || this.ColumnY == null)
                    return string.Empty;
                return this.ColumnY.ColumnName + " vs " + this.ColumnX.ColumnName;
            }
        }
        public ScatterPlotVM(ITableVM table, ColumnVM columnX, ColumnVM columnY, IDialogService dialogService, bool isDefault)
            : base(GraphHelper.GetDefaultGraphName(GraphType.ScatterPlot), table, columnX, columnY, new ShapeManager.ShapePickerVM(table, "None"), new ColorManager.ColorPickerVM(table, "None"), isDefault)
        {
            _dialogService = dialogService;

            if (this.IsGraphValid == true)
            {
                _xRetriever = ColumnX.GetFloatValueRetriever();
                _yRetriever = ColumnY.GetFloatValueRetriever();
                GraphRange rangeX;
                GraphRange rangeY;
                GetAutoScaleRange(out rangeX, out rangeY);

                SetRange(rangeX, rangeY, true);
            }

            // Set even when the graph is invalid, in which case the pickers see no valid rows.
            ShapePicker.IsRowValid = IsRowValid;
            ColorPicker.IsRowValid = IsRowValid;
        }

        /// <summary>
        /// A row counts only when both retrievers return a non-NaN value; the X check fails before
        /// Y is read.
        /// </summary>
        private bool IsRowValid(RowVM row)
        {
            if (_xRetriever == null || _yRetriever == null)
                return false;

            float test;
            if (_xRetriever.TryGetValue(row, out test) &&
                !float.IsNaN(test) &&
                _yRetriever.TryGetValue(row, out test) &&
                !float.IsNaN(test))
            {
                return true;
            }
            return false;
        }

        protected override void OnColumnUpdatedOrRemoved()
        {
            // The base handler runs first; the retrievers and ranges are then rebuilt from the
            // updated columns and the flag is incremented.
            base.OnColumnUpdatedOrRemoved();
            if (this.IsGraphValid == true)
            {
                _xRetriever = ColumnX.GetFloatValueRetriever();
                _yRetriever = ColumnY.GetFloatValueRetriever();
                GraphRange rangeX;
                GraphRange rangeY;
                GetAutoScaleRange(out rangeX, out rangeY);

                SetRange(rangeX, rangeY, true);
                RefreshFlag++;
            }
        }

        protected override void OnTableSelectionChanged()
        {
            RefreshFlag++;
        }

        protected override void OnTableCollectionChanged()
        {
            // The flag is incremented before the base handler runs.
            RefreshFlag++;
            base.OnTableCollectionChanged();
        }

        /// <summary>
        /// Bounds come only from rows with both values, then each axis is padded by 2.5% of its
        /// span on both sides; for X values from 10 to 50 the span is 40, the padding is 1, and the
        /// range becomes 9 to 51.
        /// </summary>
        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            // Bounds start at opposite extremes so the first valid point sets both ends; if no row
            // has both values, they stay at these extremes.
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            if (_xRetriever != null && _yRetriever != null)
            {
                foreach (var row in this.Table.Collection)
                {
                    float x;
                    if (_xRetriever.TryGetValue(row, out x) == false)
                        x = float.NaN;
                    float y;
                    if (_yRetriever.TryGetValue(row, out y) == false)
                        y = float.NaN;

                    if (!float.IsNaN(x) && !float.IsNaN(y))
                    {
                        if (x < minX)
                            minX = x;
                        if (x > maxX)
                            maxX = x;
                        if (y < minY)
                            minY = y;
                        if (y > maxY)
                            maxY = y;
                    }
                }
            }

            if (Utils.IsMinOrMax(minY) || Utils.IsMinOrMax(maxY) || Utils.IsMinOrMax(minX) || Utils.IsMinOrMax(maxX))
            {
                rangeX = GraphRange.Default;
                rangeY = GraphRange.Default;
            }
            else
            {
                double temp = (maxY - minY) * (.025);
                double tempX = (maxX - minX) * (.025);

                minY -= temp;
                maxY += temp;

                minX -= tempX;
                maxX += tempX;

                rangeX = new GraphRange(minX, maxX);
                rangeY = new GraphRange(minY, maxY);
            }

            // When every value is equal, the padding is zero and Min equals Max; for Min = Max = 3
            // this builds GraphRange(6, 0).
            if (rangeX.Min == rangeX.Max)
                rangeX = new GraphRange(rangeX.Max + Math.Abs(rangeX.Max), rangeX.Max - Math.Abs(rangeX.Min));
            if (rangeY.Min == rangeY.Max)
                rangeY = new GraphRange(rangeY.Max + Math.Abs(rangeY.Max), rangeY.Max - Math.Abs(rangeY.Min));

            // Ranges are capped to the column's limits, rounded to nice bounds, then capped again
            // because rounding can widen a range past those limits.
            rangeX = GraphHelper.CapRange(rangeX, ColumnX);
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
            rangeX = GraphHelper.RoundToNiceRange(rangeX);
            rangeY = GraphHelper.RoundToNiceRange(rangeY);
            rangeX = GraphHelper.CapRange(rangeX, ColumnX);
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
        }

        public override GraphType GraphType
        {
            get { return GraphType.ScatterPlot; }
            // The graph type is fixed and assignments are ignored.
            set { }
        }

        protected override FrameworkElement CreateView()
        {
            return new ScatterPlotView(_dialogService);
        }
    }
}
