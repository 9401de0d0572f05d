using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_Resources.Common
{
    public static class UserControlExtensions
    {
        /// <summary>
        /// The first element of type T named name below parent in the visual tree, or null.
        /// </summary>
        public static T GetChildFrameworkElement<T>(this DependencyObject parent, string name)
            where T : FrameworkElement
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name) return element;

                var found = GetChildFrameworkElement<T>(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The binding validation errors of the element and of everything below it in the visual
        /// tree.
        /// </summary>
        public static IEnumerable<ValidationError> GetValidationErrors(this DependencyObject element)
        {
            if (element == null) yield break;

            foreach (var error in Validation.GetErrors(element))
            {
                yield return error;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                foreach (var error in GetValidationErrors(VisualTreeHelper.GetChild(element, i)))
                {
                    yield return error;
                }
            }
        }
    }
}
