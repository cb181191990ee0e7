/*
 * Turns a card into its 1-based position in Cards; converting back is unsupported.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;

namespace USHistoryFlashcards
{
    public class CardThumbnailItemIndexConverter : IValueConverter
    {
        public IList<Card> Cards;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Cards must be set first; a card not in the list gives -1 + 1 = 0.
            return Cards.IndexOf((Card)value) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
