using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads a cell as an int; a cell that is not a whole number gives null.
    /// </summary>
    internal class StringToIntConverter : ITableColumnConverter
    {
        public object ConvertValue(object obj)
        {
            int value;
            if (Utils.TryParseInt(obj as string, out value))
            {
                return value;
            }

            return null;
        }
    }
}
