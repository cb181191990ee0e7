using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// The main content's tool bar: opens the card search and the settings.
    /// </summary>
    public partial class ToolBar : UserControl
    {
        public ToolBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Searches the cards for the text typed in the search box.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            new CardSearchWindow().Search(TxtSearch.Text);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow().Show();
        }
    }
}
