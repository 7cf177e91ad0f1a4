// Stands in for the UI framework the program is built on: looking up an element's ancestors.
using System.Windows;
using System.Windows.Media;

namespace UIFramework.WinDesk.Util
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Returns the nearest ancestor of the given type in the visual tree, or null when there is
        /// none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}
