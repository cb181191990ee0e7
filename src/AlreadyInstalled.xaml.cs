using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Shown when the installed app is opened in the browser: it only runs out of the browser.
    /// </summary>
    public partial class AlreadyInstalled : UserControl
    {
        public AlreadyInstalled()
        {
            InitializeComponent();
        }
    }
}
