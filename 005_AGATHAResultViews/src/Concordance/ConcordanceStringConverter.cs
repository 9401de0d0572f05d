using System.Globalization;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Shows a concordance percentage with the given .NET number format ("G" gives 97.5), NaN as
    /// an empty cell.
    /// </summary>
    internal class ConcordanceStringConverter : IColumnValueConverter<string, float>
    {
        private readonly string _format;

        public ConcordanceStringConverter(string format)
        {
            _format = format;
        }

        public string Convert(float value)
        {
            return float.IsNaN(value) ? string.Empty : value.ToString(_format, CultureInfo.CurrentCulture);
        }
    }
}
