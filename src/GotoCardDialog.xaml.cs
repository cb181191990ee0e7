/*
 * A card-number dialog shown as a child window: Enter or the OK button sets DialogResult to true,
 * Escape or the Cancel button sets it to false, and on load the CardNumber box gets focus with its
 * text selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace USHistoryFlashcards
{
	public partial class GotoCardDialog : ChildWindow
	{
        public GotoCardDialog()
        {
            InitializeComponent();
        }

        private void KeyGrid_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                base.DialogResult = true;
            }
            else if (e.Key == Key.Escape)
            {
                base.DialogResult = false;
            }
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the existing text lets a typed number replace it at once.
            CardNumber.Focus();
            CardNumber.SelectAll();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
	}
}
