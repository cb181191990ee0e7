/*
 * Inverts a bool in both binding directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace USHistoryFlashcards
{
    public class NegationBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; null or another type throws on the cast, and ConvertBack
            // behaves the same.
            return !((bool)value);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
