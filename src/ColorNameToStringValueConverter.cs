/*
 * Converts a Color to the name of a matching predefined color, falling back to its hex text; the
 * candidate names come from reflecting once over the Colors class.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection;

namespace USHistoryFlashcards
{
    public class ColorNameToStringValueConverter : IValueConverter
    {
        static PropertyInfo[] colors;
        static ColorNameToStringValueConverter()
        {
            Type colorType = typeof(Colors);
            colors = colorType.GetProperties(BindingFlags.Public | BindingFlags.Static);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each call reads Color-typed properties until one equals the value, so the value of
            // Colors.Red gives "Red"; when several names share a value, whichever the reflected
            // order lists first wins.
            var color = colors.Where(p => p.PropertyType == typeof (Color) && (Color) p.GetValue(null, null) == ((Color) value)).Select(p => p.Name).FirstOrDefault();
            if (string.IsNullOrEmpty(color))
                return ((Color)value).ToString();
            else
                return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
