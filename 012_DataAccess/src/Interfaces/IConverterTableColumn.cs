namespace DataAccess.Interfaces
{
    /// <summary>
    /// Defines interfacefor table column that converts from one type to another.
    /// </summary>
    public interface IConverterTableColumn : ITableColumn
    {
        /// <summary>
        /// Returns false when the value cannot be converted, instead of throwing.
        /// </summary>
        bool TryGetValue(ITableRow row, out object value);

        bool TryGetValue<T>(ITableRow row, out T value);
    }
}
