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
    }
}
