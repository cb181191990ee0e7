using System.Windows;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Visual tree helpers
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// Returns the first descendant of the given type, searching depth first in child order,
        /// or null when there is none
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T;
                if (found == null)
                {
                    found = FindVisualChild<T>(child);
                }
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
