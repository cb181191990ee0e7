using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Tells the user that the trial holds at most 40 cards; it only informs and is closed with OK.
    /// </summary>
    public partial class TrialMode : ChildWindow
    {
        public TrialMode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles when the OK button is selected, closing the window
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
