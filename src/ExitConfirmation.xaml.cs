using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public partial class ExitConfirmation : ChildWindow
    {
        public ExitConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles when the yes button is selected, exiting the program
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }

        /// <summary>
        /// Handles when the no button is selected, closing the window and going on with the study session
        /// </summary>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
