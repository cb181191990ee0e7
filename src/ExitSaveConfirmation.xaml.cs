using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace USHistoryFlashcards
{
    public partial class ExitSaveConfirmation : ChildWindow
    {
        public ExitSaveConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles key events, closing the exit confirmation window if escape is pressed
        /// </summary>
        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window like Cancel, leaving the application running.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Handles when the yes button is selected, saving and exiting the program
        /// </summary>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving and shutting down are left to the application; this window does not close
            // itself first.
            App.Instance.SaveAndShutdown();
        }

        /// <summary>
        /// Handles when the no button is selected, shutting down without saving
        /// </summary>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down without saving, discarding any unsaved changes.
            App.Instance.Shutdown();
        }

        /// <summary>
        /// Handles when the cancel button is selected, closing the exit confirmation window
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
