using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using Telerik.Windows.Controls;


namespace USHistoryFlashcards
{
    /// <summary>
    /// The app's main page.
    /// </summary>
    public partial class MainPage : UserControl
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the <see cref="MainContent"/> control.
        /// </summary>
        public MainContent MainContent { get; set; }
                
        #endregion


        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // Created after InitializeComponent so MainContainer exists when the content is added.
            this.MainContent = new MainContent();
            
            // Add main content controls to the UI.
            this.MainContainer.Children.Add(this.MainContent);
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Handles a press on the corner handle. Only an out-of-browser app with elevated
        /// permissions may resize its own window, so in the browser or without elevation the press
        /// does nothing.
        /// </summary>
        private void ResizeWindowFromBottom(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions)
            {
                // Hands the drag to the system window from the bottom-right edge, matching the
                // handle's place on the page.
                Application.Current.MainWindow.DragResize(WindowResizeEdge.BottomRight);
            }
        }

        #endregion
    }
}
