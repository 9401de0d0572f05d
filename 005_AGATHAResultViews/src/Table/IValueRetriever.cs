/*
 * Try-pattern read of a value of type T from a row, returning whether it succeeded.
 */
namespace AGATHA_ResultViews.Table
{
    public interface IValueRetriever<T>
    {
        bool TryGetValue(Row.RowVM row, out T value);
    }
}
