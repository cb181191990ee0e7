/*
 * Wraps a ListBox of Card thumbnails and exposes its single and multiple selection. It also fills
 * a panel with the selected card's spaced-repetition figures. Each selection change first notifies
 * the main content, then refreshes that panel. A slider sets the thumbnail height.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Windows.Threading;

namespace USHistoryFlashcards
{
    public partial class ThumbnailList : UserControl
    {
        public ThumbnailList()
        {
            InitializeComponent();
        }

        #region Properties

        public Card SelectedCard
        {
            get
            {
                return ListBoxCardThumbnails.SelectedItem as Card;
            }

            set
            {
                // Returning early avoids reassigning the selection when the same card is passed
                // again.
                if (ListBoxCardThumbnails.SelectedItem == value)
                {
                    return;
                }

                ListBoxCardThumbnails.SelectedItem = value;
            }
        }

        public System.Collections.IList SelectedCards
        {
            get
            {
                return ListBoxCardThumbnails.SelectedItems;
            }

            set
            {
                // Assigning SelectedItem replaces any earlier selection with the first card. The
                // rest are then added, so [a, b, c] ends with all three selected.
                ListBoxCardThumbnails.SelectedItem = value[0];

                for (int i = 1; i < value.Count; i++)
                {
                    ListBoxCardThumbnails.SelectedItems.Add(value[i]);
                }
            }
        }

        #endregion

        /// <summary>
        /// Any property change refreshes the whole panel; the property name is ignored.
        /// </summary>
        void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateSpacedCardStats();
        }

        public void ListBoxCardThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The main content is updated before the stats, which read the same selected item.
            App.Instance.MainContent.UpdateCardSelection();

            UpdateSpacedCardStats();
        }

        public void UpdateSpacedCardStats()
        {
            Card card = ListBoxCardThumbnails.SelectedItem as Card;

            // The panel is hidden both when nothing, or a non-Card item, is selected and when play
            // mode is on.
            if (card == null || Settings.Instance.PlayMode)
            {
                SpacedCardStats.Visibility = Visibility.Collapsed;
                return;
            }

            SpacedCardStats.Visibility = Visibility.Visible;

            SpacedCardStats.StatInterval.Text = card.IV + " days";
            SpacedCardStats.StatStatus  .Text = card.SpacedStatus;

            var viewed = card.LastViewed;
            // A null LastViewed is shown as an invitation to start, and a null NextView as no
            // schedule.
            if (viewed != null) SpacedCardStats.StatLast.Text = viewed.Value.ToShortDateString();
            else                SpacedCardStats.StatLast.Text = "Start Now!";

            var nextView = card.NextView;
            if (nextView != null) SpacedCardStats.StatNext.Text = nextView.Value.ToShortDateString();
            else                  SpacedCardStats.StatNext.Text = "No Schedule";
        }

        private void SliderThumbnailSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Larger slider values give smaller thumbnails: 0 gives 127, 0.5 gives 63.5, and 1
            // gives 0.
            ListBoxCardThumbnails.ItemHeight = ((1 - e.NewValue) * 127);
        }
    }
}
