using DataAccess;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Writes stored values as cell text: floats and doubles rounded, with NaN as an empty cell.
    /// </summary>
    internal class ColumnStringConverter : IColumnValueConverter<string, float>, IColumnValueConverter<string, double>,
        IColumnValueConverter<string, int>, IColumnValueConverter<string, long>, IColumnValueConverter<string, bool>
    {
        public string Convert(float value)
        {
            return Utils.RoundFloatToString(value);
        }

        public string Convert(double value)
        {
            return Utils.RoundDoubleToString(value);
        }

        public string Convert(int value)
        {
            return value.ToString();
        }

        public string Convert(long value)
        {
            return value.ToString();
        }

        public string Convert(bool value)
        {
            return value.ToString();
        }
    }
}
