/*
 * Extends ListBox with an ItemHeight dependency property that defaults to 127 and can be read by
 * templates or bindings; no code in this class uses the value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public class CardThumbnailListBox : ListBox
    {
        #region "Dependency Properties"
        /// <summary>
        /// Default item height is 127; the change callback does nothing with the new value.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(CardThumbnailListBox), new PropertyMetadata(127d, OnItemHeightChanged));
        #endregion

        private static void OnItemHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// CLR wrapper over ItemHeightProperty; the getter unboxes the stored double, so it returns
        /// 127 until a value is set.
        /// </summary>
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }


#region Constructor
        public CardThumbnailListBox()
        {
        }
       
       
#endregion
    }
}
