/*
 * A child dialog whose OK and cancel handlers report the user's choice as DialogResult true or
 * false.
 */
using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public partial class MacTest : ChildWindow
    {
        public MacTest()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes the child window.
            this.DialogResult = true;
        }
		
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
    }
}
