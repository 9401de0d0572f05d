/*
 * Decorates another color provider. Fill and border colors come from the wrapped provider unless
 * the point's row has not passed the filter, in which case both become light gray.
 */
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.CNPlot
{
    internal class CNCallsSampleFilterBasedColorProvider : IGraphPointColorProvider
    {
        private readonly IGraphPointColorProvider _originalColorProvider;

        public CNCallsSampleFilterBasedColorProvider(IGraphPointColorProvider originalColorProvider)
        {
            _originalColorProvider = originalColorProvider;
        }

        public Color GetColor(object data)
        {
            // The wrapped provider is still queried for filtered-out rows, so its own cast
            // requirements on data apply to every point.
            var original = _originalColorProvider.GetColor(data);
            return GetColorFilterBased(data, original);
        }

        public Color GetBorderColor(object data)
        {
            var original = _originalColorProvider.GetBorderColor(data);
            return GetColorFilterBased(data, original);
        }

        private Color GetColorFilterBased(object data, Color original)
        {
            // The data must be a CNCallsData whose Tag is a RowVM. A null Tag throws
            // NullReferenceException when PassedFilter is read.
            var rowVm = (RowVM)((CNCallsData)data).Tag;
            if (!rowVm.PassedFilter)
                return Colors.LightGray;
            return original;
        }
    }
}
