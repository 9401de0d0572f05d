/*
 * Threshold test that returns true, false, or null as a third outcome.
 */
namespace AGATHA_ResultViews.Table
{
    public interface IThresholdChecker<T>
    {
        bool? PassThreshold(T value);
    }
}
