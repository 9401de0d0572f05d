namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines a method of converting value.
    /// </summary>
    internal interface ITableColumnConverter
    {
        /// <summary>
        /// Converts a value read from a table into the type the column needs.
        /// </summary>
        object ConvertValue(object obj);
    }
}
