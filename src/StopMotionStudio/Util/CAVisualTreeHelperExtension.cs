using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace StopMotionStudio.Util
{
    public static class CAVisualTreeHelperExtension
    {
        /// <summary>
        /// Walks up the visual tree from the element and returns the first ancestor with the given
        /// name, or null when there is none.
        /// </summary>
        public static FrameworkElement FindAncestor(DependencyObject from, string name)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(from);
            while (parent != null)
            {
                if (parent is FrameworkElement element && element.Name == name)
                {
                    return element;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Walks up the visual tree from the element and returns the first ancestor of type T, or
        /// null when there is none.
        /// </summary>
        public static T GetFirstAncestorOfType<T>(this DependencyObject from) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(from);
            while (parent != null)
            {
                if (parent is T found)
                {
                    return found;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
