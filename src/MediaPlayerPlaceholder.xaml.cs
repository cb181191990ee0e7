using System;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Stands in for a video that the app does not play itself (a YouTube link): it shows the
    /// video's thumbnail and keeps the video's address.
    /// </summary>
    public partial class MediaPlayerPlaceholder : UserControl
    {
        public Uri Source { get; set; }

        public MediaPlayerPlaceholder()
        {
            InitializeComponent();
        }
    }
}
