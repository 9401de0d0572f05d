/*
 * Turns copy-number call items into graph points for the plot and computes the axis ranges for
 * them. The constructor builds a sorted, distinct barcode list and maps each barcode to a 1-based
 * x position for the coordinates provider. Colour, shape and selection providers are passed
 * alongside to a converting enumerator, which is created fresh for every pass over the data. The
 * shape and selection providers are optional and stay null when no manager is supplied. Y range
 * auto-sizing pads the observed ratio span so points do not sit on the plot edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_ResultViews.CNPlot.Rendering;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.ShapeManager;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNCallsDataToGraphPointConverter : Enumerable<GraphPoint>, IGraphPointsSource
    {
        /// <summary>
        /// Fraction of the ratio span added below the minimum and above the maximum by
        /// CalculateAutoRangeY.
        /// </summary>
        private const float ValuesRangeExtentFactor = 0.1f;

        private readonly IEnumerable<CNCallsData> _dataSource;
        private readonly CNCallsDataSelectionProvider _selectionProvider;
        private readonly CNCallDataCoordinatesProvider _coordinatesProvider;
        private readonly IGraphPointColorProvider _colorProvider;
        private readonly CNCallsShapeProvider _shapeProvider;

        public CNCallsDataToGraphPointConverter(
            IEnumerable<CNCallsData> dataSource,
            IGraphPointColorProvider colorProvider,
            ShapeManagerVM shapeManager = null,
            SelectionManager selectionManager = null)
        {
            _dataSource = dataSource;
            // This is a deferred query, so every read of Barcodes (including each RangeX and
            // Count) enumerates the data source again, while the x lookup built next is
            // materialised only once.
            Barcodes = dataSource
                .Select(item => item.Barcode)
                .Distinct()
                .OrderBy(barcode => barcode);
            _coordinatesProvider = new CNCallDataCoordinatesProvider(CreateBarcodeXValueLookup(Barcodes));
            _colorProvider = colorProvider;
            _shapeProvider = shapeManager == null ? null : new CNCallsShapeProvider(shapeManager);
            _selectionProvider = selectionManager == null ? null : new CNCallsDataSelectionProvider(selectionManager);
        }

        public IEnumerable<string> Barcodes { get; }
        /// <summary>
        /// Positions run from 1 to the barcode count, so this range adds one empty unit on each
        /// side; with three barcodes the range is 0 to 4.
        /// </summary>
        public GraphRange RangeX => new GraphRange(0, Barcodes.Count() + 1);
        public GraphRange RangeY { get; set; }

        /// <summary>
        /// Barcodes are numbered by their sorted order starting at 1, e.g. "A","B","C" map to
        /// 1,2,3; the input is already distinct, so ToDictionary meets no duplicate keys.
        /// </summary>
        private static Dictionary<string, int> CreateBarcodeXValueLookup(IEnumerable<string> barcodes)
        {
            return barcodes
                .Select((barcode, index) => new { Barcode = barcode, Value = index + 1 })
                .ToDictionary(item => item.Barcode, item => item.Value);
        }

        public GraphRange CalculateAutoRangeY()
        {
            // With no data there is no ratio span, so an empty range is returned instead of
            // letting Min and Max throw on an empty sequence.
            if (!_dataSource.Any())
            {
                return GraphRange.Empty;
            }

            float min = _dataSource.Min(i => i.Ratio);
            float max = _dataSource.Max(i => i.Ratio);

            // A flat or near-flat span would give a zero-height axis, so a fixed one-unit margin
            // is used; e.g. all ratios 0.5 give 0.5 minus 1 to 0.5 plus 1.
            if (Math.Abs(max - min) < 0.0001)
            {
                return new GraphRange(min - 1f, max + 1f);
            }

            // For example min -1 and max 3 give a span of 4, an extent of 0.4, and a range of -1.4
            // to 3.4.
            float extent = Math.Abs(max - min) * ValuesRangeExtentFactor;
            return new GraphRange(min - extent, max + extent);
        }


        public override IEnumerator<GraphPoint> GetEnumerator()
        {
            return new CNCallsDataToGraphPointEnumerator(_dataSource.GetEnumerator(), _coordinatesProvider, _colorProvider, _shapeProvider, _selectionProvider);
        }
    }
}
