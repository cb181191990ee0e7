using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace USHistoryFlashcards
{
    /// <summary>
    /// True shows the element, false collapses it; a non-bool value throws on the cast.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
