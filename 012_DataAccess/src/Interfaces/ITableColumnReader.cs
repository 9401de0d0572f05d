/*
 * Declares a single step that hands a table row to the implementer.
 */
namespace DataAccess.Interfaces
{
    public interface ITableColumnReader
    {
        void SetRow(ITableRow row);
    }
}
