/*
 * Lists the choices for splitting a view: none, horizontal or vertical.
 */
namespace AGATHA_ResultViews.Analysis
{
    public enum SplitOption
    {
        Disabled,
        Horizontal,
        Vertical
    }
}
