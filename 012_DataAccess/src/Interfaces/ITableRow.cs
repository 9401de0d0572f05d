namespace DataAccess.Interfaces
{
    /// <summary>
    /// Row object for table reader. Contains ID and values for each column.
    /// </summary>
    public interface ITableRow
    {
        /// <summary>
        /// Row key; it can be changed after the row is created.
        /// </summary>
        string ID
        {
            get;
            set;
        }

        /// <summary>
        /// Values for the row, indexed by ITableColumn.ColumnIndex.
        /// </summary>
        object[] ColumnValues { get; }

        /// <summary>
        /// Position of the row in the table; it can be set, for example when rows are filtered or
        /// deleted.
        /// </summary>
        int RowIndex { get; set; }
    }
}
