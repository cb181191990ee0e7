using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// A popup list of choices built on Dialog. Set ItemsSource, attach Closed and call Show();
    /// when Closed is raised, SelectedIndex holds the index of the chosen item, or null when the
    /// menu was dismissed by a click outside it.
    /// </summary>
    public class Menu : Dialog
    {
        ListBox listBox;

        /// <summary>
        /// The items listed by the menu
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// Index of the chosen item; null until an item is chosen
        /// </summary>
        public int? SelectedIndex { get; private set; }

        /// <summary>
        /// Raised once the menu has closed, with or without a choice
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Returns the list, built on the first call
        /// </summary>
        protected override FrameworkElement GetContent()
        {
            if (listBox == null)
            {
                listBox = new ListBox();
                listBox.ItemsSource = ItemsSource;
                listBox.SelectionChanged += ListBox_SelectionChanged;
            }
            return listBox;
        }

        /// <summary>
        /// Choosing an item keeps its index and closes the menu
        /// </summary>
        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedIndex >= 0)
            {
                SelectedIndex = listBox.SelectedIndex;
                CloseMenu();
            }
        }

        /// <summary>
        /// A click outside the list closes the menu with no choice
        /// </summary>
        protected override void OnClickOutside()
        {
            SelectedIndex = null;
            CloseMenu();
        }

        void CloseMenu()
        {
            Close();
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }
}
