using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace USHistoryFlashcards
{
    /// <summary>
    /// A dialog the users gets when linked images are not loaded and it needs to decide whether they
    /// should be loaded or not.
    /// </summary>
    public partial class LinkedImagesCheck : ChildWindow
    {
        #region Public methods
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedImagesCheck"/> class.
        /// </summary>
        public LinkedImagesCheck()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Checks linked images if unloaded and the Linked Images check setting
        /// is enabled.
        /// </summary>
        public static void Check()
        {
            // Leaves the dialog unshown when the user has turned off asking, even if images are
            // unloaded.
            if (Settings.Instance.CheckLinkedImages)
            {
                // Show the Linked Images Check dialog, if there are linked images
                // to check.
                if (Storage.UnloadedLinkedImageAssets.Count > 0)
                {
                    // Shown only with at least one unloaded linked image, so an empty list never
                    // brings up the dialog.
                    LinkedImagesCheck check = new LinkedImagesCheck();
                    check.Show();
                }
            }
        }

        #endregion


        #region Private methods

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the box is ever in the indeterminate state.
            Settings.Instance.CheckLinkedImages = this.chkCheckLinkedImages.IsChecked.Value;
            // Saved before loading starts, so the choice is kept even if loading fails.
            Settings.Instance.Save();
            LinkedImagesWindow linkedImagesWindow = new LinkedImagesWindow();
            linkedImagesWindow.LoadLinkedImages();
            this.DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // The "ask again" choice is kept when declining too, unlike Cancel, which saves
            // nothing.
            Settings.Instance.CheckLinkedImages = this.chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();
            this.DialogResult = false;
        }

        #endregion
    }
}
