/*
 * Colors a CNCallsData point by passing its Tag, cast to RowVM, to the color manager for both the
 * fill and border colors. A Tag of any other type throws InvalidCastException.
 */
using AGATHA_ResultViews.Table.Row;
using DataAccess.TextFile;
using System.Windows.Media;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNCallsColorProvider : IGraphPointColorProvider
    {
        private readonly ColorManager.ColorManagerVM _colorManager;

        public CNCallsColorProvider(ColorManager.ColorManagerVM colorManager)
        {
            _colorManager = colorManager;
        }

        public Color GetColor(object data)
        {
            var callsData = (CNCallsData)data;
            return _colorManager.GetColor((RowVM)callsData.Tag);
        }

        public Color GetBorderColor(object data)
        {
            var callsData = (CNCallsData)data;
            return _colorManager.GetBorderColor((RowVM)callsData.Tag);
        }
    }
}
