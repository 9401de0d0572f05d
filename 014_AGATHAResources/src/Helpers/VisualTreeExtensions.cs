using System.Windows;
using System.Windows.Media;

namespace AGATHA_Resources.Helpers
{
    /// <summary>
    /// Visual tree helpers; kept apart from the other helpers because they use WPF types.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of type T below parent in the visual tree (depth first), or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;

                var descendant = FindVisualChild<T>(child);
                if (descendant != null) return descendant;
            }
            return null;
        }
    }
}
