using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoPlayer
{
    /// <summary>
    /// The app's video and audio player: a MediaElement with a play/pause button. It plays a
    /// stored data file (SetSource) or a web address (Source), and passes on the element's
    /// MediaOpened and MediaFailed with itself as sender.
    /// </summary>
    public partial class Page : UserControl
    {
        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        bool isPlaying;

        public Page()
        {
            InitializeComponent();
        }

        public Uri Source
        {
            get { return Media.Source; }
            set { Media.Source = value; }
        }

        public void SetSource(Stream stream)
        {
            Media.SetSource(stream);
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (MediaOpened != null)
            {
                MediaOpened(this, e);
            }
        }

        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (MediaFailed != null)
            {
                MediaFailed(this, e);
            }
        }

        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            Media.Stop();
            isPlaying = false;
            BtnPlay.Content = "Play";
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (isPlaying)
            {
                Media.Pause();
                BtnPlay.Content = "Play";
            }
            else
            {
                Media.Play();
                BtnPlay.Content = "Pause";
            }
            isPlaying = !isPlaying;
        }
    }
}
