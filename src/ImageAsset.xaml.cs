/*
 * Shows one picture, taken either from a stored data file or from a URL, and then replaces the
 * loading indicator with the picture or with a failure panel that shows the name. StateChanged is
 * raised in both cases. When a file name is set it takes precedence: the file is read
 * synchronously, and the result is posted through the Dispatcher. Otherwise the Image element's
 * own ImageOpened and ImageFailed events report the outcome. LoadNow runs the same steps for
 * visuals that never raise Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace USHistoryFlashcards
{
    public partial class ImageAsset : UserControl
    {
        #region Public Properties

        public string ImageUrl  { get; set; }
        public string ImageFile { get; set; }

        #endregion

        #region Public Events

        public event EventHandler StateChanged;

        #endregion

        #region Public Functions

        public ImageAsset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Either argument may be null: a data file name for an imported image, a URL for a web
        /// image. The picture is read once the control is loaded.
        /// </summary>
        public ImageAsset(string imageUrl, string imageFile)
            : this()
        {
            ImageUrl  = imageUrl;
            ImageFile = imageFile;
        }

        /// <summary>
        /// Shrinks, and never enlarges, to fit the container while keeping the aspect ratio. An
        /// 800x600 picture in a 400x400 box becomes 400x300, and a 300x900 picture becomes about
        /// 133x400.
        /// </summary>
        public void FitToSize(Size container)
        {
            var image = Image.Source as BitmapImage;
            Size imageSize = new Size(image.PixelWidth, image.PixelHeight);

            if (imageSize.Width > container.Width)
            {
                double scale = container.Width / imageSize.Width;
                imageSize.Width  *= scale;
                imageSize.Height *= scale;
            }

            // Runs after the width step, so a picture that is still too tall is scaled again from
            // its already reduced size.
            if (imageSize.Height > container.Height)
            {
                double scale = container.Height / imageSize.Height;
                imageSize.Height *= scale;
                imageSize.Width  *= scale;
            }

            Width  = imageSize.Width;
            Height = imageSize.Height;
        }

        /// <summary>
        /// A page visual never joins the live tree, so it raises no Loaded: a printed face reads
        /// its stored picture through this, and shows it, or the file name, at once.
        /// </summary>
        public void LoadNow()
        {
            UserControl_Loaded(this, null);
            if (Image.Source != null) LoadingDone(); else LoadingFailed();
        }

        #endregion

        #region Event Handlers

        private void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            if (ImageFile != null)
            {
                // BeginInvoke takes a Delegate, so the method groups are first held as typed
                // Action values.
                Action execLoadingDone = LoadingDone, execLoadingFailed = LoadingFailed;

                try
                {
                    var image = new BitmapImage();
                    using (var stream = Storage.OpenDataFileForReading(ImageFile))
                    {
                        image.SetSource(stream);
                    }

                    Image.Source = image;
                    
                    // Posting the handler defers StateChanged until the current Loaded handler has
                    // returned.
                    Dispatcher.BeginInvoke(execLoadingDone);
                }
                catch
                {
                    Dispatcher.BeginInvoke(execLoadingFailed);
                }

                // Leaving here means a URL that is also set is never tried.
                return;
            }

            if (ImageUrl != null)
            {
                // The handlers are attached before Source is assigned, so the open or fail event
                // they wait for is not missed.
                Image.ImageOpened += onImageOpened;
        
                Image.ImageFailed += onError;

                Image.Source = new BitmapImage(new Uri(ImageUrl, UriKind.RelativeOrAbsolute));
            }
        }

        private void onImageOpened(Object sender, RoutedEventArgs e)
        {
            Loading.Visibility = System.Windows.Visibility.Collapsed;
            Image .Visibility  = System.Windows.Visibility.Visible;

            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }

        private void onError(Object sender, ExceptionRoutedEventArgs e)
        {
            Loading.Visibility = System.Windows.Visibility.Collapsed;
            Failed .Visibility = System.Windows.Visibility.Visible;
            
            // The file name wins here for the same reason it wins when loading: it is the source
            // that was tried.
            if (ImageFile != null) BrokenUrl.Text = ImageFile; else
            if (ImageUrl  != null) BrokenUrl.Text = ImageUrl;

            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Both wrappers pass null arguments, which the handlers never read.
        /// </summary>
        private void LoadingDone()
        {
            onImageOpened(this, null);
        }

        private void LoadingFailed()
        {
            onError(this, null);
        }

        #endregion
    }
}
