using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a cell as a float rounded to the given precision (see Utils.RoundFloat); a cell that
    /// is not a number gives null.
    /// </summary>
    internal class StringToFloatConverter : ITableColumnConverter
    {
        private readonly int _precision;

        public StringToFloatConverter(int precision = Utils.PRECISION)
        {
            _precision = precision;
        }

        public object ConvertValue(object obj)
        {
            float value;
            if (Utils.TryParseFloat(obj as string, out value))
            {
                return Utils.RoundFloat(value, _precision);
            }

            return null;
        }
    }
}
