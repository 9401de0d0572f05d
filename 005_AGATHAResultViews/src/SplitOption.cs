/*
 * Split layout choices: disabled, horizontal or vertical.
 */
namespace AGATHA_ResultViews
{
    public enum SplitOption
    {
        Disabled,
        Horizontal,
        Vertical
    }
}
