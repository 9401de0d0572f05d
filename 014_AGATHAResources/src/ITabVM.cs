namespace AGATHA_Resources
{
    /// <summary>
    /// A view model shown as a tab.
    /// </summary>
    public interface ITabVM
    {
        string TabName { get; }
    }
}
