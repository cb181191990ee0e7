using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Shown in the browser while the app is not installed, and out of the browser when the
    /// installed copy lacks elevated permissions.
    /// </summary>
    public partial class InstallPage : UserControl
    {
        public InstallPage()
        {
            InitializeComponent();

            // An installed copy can't install itself again, so it only gets the line telling the
            // user how to reinstall with elevated trust.
            if (Application.Current.InstallState == InstallState.Installed)
            {
                BtnInstall.Visibility = Visibility.Collapsed;
                TxtNotElevated.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Asks the user to install the app out of the browser.
        /// </summary>
        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Install();
        }
    }
}
