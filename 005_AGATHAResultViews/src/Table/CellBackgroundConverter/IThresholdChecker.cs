/*
 * Tests a value of type T against a threshold and returns a nullable bool.
 */
namespace AGATHA_ResultViews.Table.CellBackgroundConverter
{
    public interface IThresholdChecker<T>
    {
        bool? PassThreshold(T value);
    }
}
