namespace AGATHA_Resources
{
    /// <summary>
    /// Marks a view model that keeps its selection in step with other views.
    /// </summary>
    public interface ISyncingVM
    {
    }
}
