/*
 * Lists tick placements: inside, outside or both sides.
 */
namespace AGATHA_ResultViews.CNPlot.Settings
{
    public enum TickPosition
    {
        Inside,
        Outside,
        Both
    }
}
