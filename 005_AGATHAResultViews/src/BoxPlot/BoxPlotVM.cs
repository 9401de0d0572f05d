using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Thresholds;
using DataAccess;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AGATHA_ResultViews.BoxPlot
{
    /// <summary>
    /// Groups the table rows by ColumnX and builds one bucket per group from ColumnY values.
    /// </summary>
    public class BoxPlotVM : ThresholdGraphTabVM
    {
        private const string AllOthersNameGroupConst = "(All Others)";
        /// <summary>
        /// Column key for which rows are grouped by time instead of by value.
        /// </summary>
        private const string ZensaroScanDateConst = "zensaro-scan-date";

        private readonly IDialogService _dialogService;

        private List<BoxPlotBucket> _buckets;
        public List<BoxPlotBucket> Buckets
        {
            get { return _buckets; }
            private set
            {
                _buckets = value;
                OnPropertyChanged(nameof(Buckets));
            }
        }

        public string Title { get; private set; }

        public BoxPlotVM(ITableVM table, ColumnVM groupColumn, ColumnVM columnY, IDialogService dialogService, bool isDefault)
            : base(GraphHelper.GetDefaultGraphName(GraphType.BoxPlot), table, groupColumn, columnY, null, null, isDefault)
        {
            Title = $"{ColumnY.ColumnName} by {ColumnX.ColumnName}";
            _dialogService = dialogService;
            // Buckets must be loaded before the range is computed, because GetAutoScaleRange reads
            // Buckets.
            LoadBuckets();
            GetAutoScaleRange(out GraphRange maxRangeX, out GraphRange maxRangeY);
            SetRange(maxRangeX, maxRangeY, true);
        }

        protected override void OnColumnUpdatedOrRemoved()
        {
            base.OnColumnUpdatedOrRemoved();
            LoadBuckets();
        }

        protected override void OnTableCollectionChanged()
        {
            LoadBuckets();
            base.OnTableCollectionChanged();
        }

        private void LoadBuckets()
        {
            if (!IsGraphValid)
            {
                // An empty list instead of null keeps Buckets safe to enumerate and bind.
                Buckets = new List<BoxPlotBucket>();
                return;
            }

            List<BoxPlotBucket> buckets = new List<BoxPlotBucket>();
            GroupManagerVM vm = GroupManagerFactory();
            IValueRetriever<float> valueRetriever = ColumnY.GetFloatValueRetriever();
            foreach (CustomGroup group in vm.Groups)
            {
                buckets.Add(new BoxPlotBucket(group.GroupDisplayName, group.Rows, valueRetriever));
            }

            Buckets = buckets;

            // A manual Y range is only ever widened, and only when the new data reaches beyond it.
            if (AutoScale)
            {
                return;
            }

            GetAutoScaleRange(out GraphRange maxRangeX, out GraphRange maxRangeY);
            if (CustomRangeY.Min > maxRangeY.Min || CustomRangeY.Max < maxRangeY.Max)
            {
                SetRange(CustomRangeX, new GraphRange(Math.Min(CustomRangeY.Min, maxRangeY.Min), Math.Max(CustomRangeY.Max, maxRangeY.Max)), false);
            }
        }

        private GroupManagerVM GroupManagerFactory()
        {
            GroupManagerVM vm = null;
            if (ColumnX.ColumnKey == ZensaroScanDateConst)
            {
                vm = new TimeGroupManagerVM(ColumnX, Table.Collection.ToList(), null, 50);
            }
            else
            {
                vm = new NormalGroupManagerVM(ColumnX, Table.Collection.ToList(), null, 50);
            }

            return vm;
        }

        /// <summary>
        /// The X range is always the default, since buckets share the width equally whatever the
        /// range.
        /// </summary>
        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            //x range is not relevant for bucket and can be set to min/max values, so the buckets will be rendered with the equal width
            //in other graph types, values on x axis are either numbers, or dates, so it is possible to delete values outside of chosen range to "zoom" them
            rangeX = GraphRange.Default;

            if (!IsGraphValid)
            {
                rangeX = GraphRange.Default;
                rangeY = GraphRange.Default;
                return;
            }

            float min = float.MaxValue;
            float max = float.MinValue;
            List<BoxPlotBucket> validBuckets = Buckets.Where(b => !b.Invalid).ToList();
            if (validBuckets.Count > 0)
            {
                min = validBuckets.Min(b => b.Min);
                max = validBuckets.Max(b => b.Max);
                // If Utils.IsMinOrMax flags either extreme, the default range is used.
                if (Utils.IsMinOrMax(min) || Utils.IsMinOrMax(max))
                {
                    rangeY = GraphRange.Default;
                }
                else
                {
                    // Adds 2.5% headroom on each side. For example, values from 10 to 50 give
                    // [9;51].
                    double headRoom = (max - min) * 0.025;
                    rangeY = new GraphRange(min - headRoom, max + headRoom);
                    // When all values are equal the headroom is zero and the range has zero
                    // length, which the control will not draw.
                    if (rangeY.Min == rangeY.Max)
                    {
                        rangeY = AdjustCustomRange(CustomRangeY, rangeY);
                    }
                }
            }
            else
            {
                rangeY = GraphRange.Default;
            }

            // The range is capped a second time because rounding to a nice range can push it past
            // the column's limits.
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
            rangeY = GraphHelper.RoundToNiceRange(rangeY);
            rangeY = GraphHelper.CapRange(rangeY, ColumnY);
        }

        protected override void SetRange(GraphRange rangeX, GraphRange rangeY, bool autoScaleRange)
        {
            // A manual range is merged with the auto range, so zooming can widen the view but
            // never hide data.
            if (!autoScaleRange)
            {
                rangeX = new GraphRange(Math.Min(_autoRangeX.Min, rangeX.Min), Math.Max(_autoRangeX.Max, rangeX.Max));
                rangeY = new GraphRange(Math.Min(_autoRangeY.Min, rangeY.Min), Math.Max(_autoRangeY.Max, rangeY.Max));
                rangeY = AdjustCustomRange(rangeY, _autoRangeY);
            }

            base.SetRange(rangeX, rangeY, autoScaleRange);
        }

        public override GraphType GraphType
        {
            get { return GraphType.BoxPlot; }
            // The graph type is fixed, so assignments are ignored.
            set { }
        }

        /// <summary>
        /// AGATHA has an approach to show range of all data for graphs where points are dismissed when zoomed, e.g. in scatterplot. Example:
        /// auto range: [0;~10]
        /// zoom: [x;10] the points between x and 0 not shown
        /// custom range is used in this case to show all data points even if not all of them are in a zoomed range, e.g.
        /// zoom: [x;~10*2]
        /// 
        /// In bucket graph scaling is not used, buckets just divide width of the whole graph between themselves, so it is irrelevant and
        /// auto range is used as a custom one - it is ensured that all data points are shown and buckets themselves are NOT dismissed
        /// 
        /// By setting custom range = custom range + auto range the approach above is emulated:
        /// auto range: [0;~10]
        /// custom range: [x;10] + [0;~10] = [0; ~10]
        /// outside changes:[0;~10] + [y;~9] = [0; 10]
        /// As you can see the minimum value(x) was ignored since it's less, the same with the maximum value, which is in the ~9..10 range, bounded by a nice one
        /// </summary>
        private GraphRange AdjustCustomRange(GraphRange range, GraphRange autoRange)
        {
            double min = range.Min;
            double max = range.Max;
            bool changed = false;
            if (min > autoRange.Min)
            {
                float buckMin = Buckets.Where(b => !b.Invalid).Min(b => b.Min);
                if (buckMin < autoRange.Min)
                {
                    min = buckMin;
                    changed = true;
                }
            }

            if (max < autoRange.Max)
            {
                float buckMax = Buckets.Where(b => !b.Invalid).Max(b => b.Max);
                if (buckMax > max)
                {
                    max = buckMax;
                    changed = true;
                }
            }

            // The range is rounded to a nice one only when it was extended, so an unchanged range
            // keeps its exact bounds.
            return changed ? GraphHelper.RoundToNiceRange(new GraphRange(min, max)) : new GraphRange(min, max);
        }

        protected override FrameworkElement CreateView()
        {
            return new BoxPlotView(_dialogService);
        }
    }

}
