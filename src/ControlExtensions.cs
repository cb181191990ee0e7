using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Visual tree look-ups for controls and their templates
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Returns the nearest ItemsControl above the element in the visual tree, such as the list
        /// box of a list box item, or null when there is none
        /// </summary>
        public static ItemsControl FindItemsControlParent(this FrameworkElement element)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is ItemsControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as ItemsControl;
        }

        /// <summary>
        /// Returns the element of the given name in the control's applied template, or null when
        /// there is none of that type
        /// </summary>
        public static T GetTemplateChild<T>(this Control control, string name) where T : FrameworkElement
        {
            // The template's root is the control's only visual child and holds the template's names.
            FrameworkElement templateRoot = VisualTreeHelper.GetChild(control, 0) as FrameworkElement;
            return templateRoot.FindName(name) as T;
        }
    }
}
