/*
 * Builds a control whose content plays the source given at construction. A string names a stored
 * data file played through a video page, while an absolute http or https Uri becomes a thumbnail
 * placeholder for YouTube links or a video page pointed at the address. Streams opened for data
 * files are tracked in the shared OpenStreams list and disposed and removed on unload or on a
 * later load. Invalid sources are reported in a message box and leave Content null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace USHistoryFlashcards
{
    public class MediaPlayer : ContentControl
    {
        static MediaPlayer()
        {
            OpenStreams = new List<Stream>();
        }

        object source = null;
        public object Source
        {
            get { return source; }
        }

        private MediaPlayer()
        {
            DefaultStyleKey = typeof(MediaPlayer);

            // On each load any stream still held from an earlier stay in the tree is removed from
            // OpenStreams, disposed and cleared.
            this.Loaded += delegate
            {
                if (stream != null)
                {
                    OpenStreams.Remove(stream);
                    stream.Dispose();
                    stream = null;
                }
            };
        }

        public MediaPlayer(object source)
            : this()
        {
            this.source = source;
            Content = GetContentFromSource(source);

            // The stream opened for a data file is released when the player leaves the tree.
            Unloaded += new RoutedEventHandler(source_Unloaded);
        }

        static bool GetYoutubeThumbnailUriFromYoutubeUri(Uri source, out Uri thumbnail)
        {
            thumbnail = null;
            // Hosts are matched by substring, so any host containing youtube.com qualifies; the id
            // is the v query value, e.g. watch?v=abc123&t=5 yields abc123.
            if (source.Host.Contains("youtube.com"))
            {
                Regex r = new Regex(@"[\?&]v=([^&=\""]+)", RegexOptions.IgnoreCase);
                MatchCollection matches = r.Matches(source.ToString());
                if (matches.Count > 0 && matches[0].Groups.Count > 0)
                {
                    thumbnail = new Uri(string.Format(@"http://img.youtube.com/vi/{0}/default.jpg", matches[0].Groups[1].Value), UriKind.RelativeOrAbsolute);
                    return true;
                }
                return false;
            }
            if (source.Host.Contains("youtu.be"))
            {
                // Short links carry the id as the first path segment: youtu.be/abc123?t=5 yields
                // abc123.
                Regex r = new Regex(@"youtu.be/([^(\?|/)]+)", RegexOptions.IgnoreCase);
                MatchCollection matches = r.Matches(source.ToString());
                if (matches.Count > 0 && matches[0].Groups.Count > 0)
                {
                    thumbnail = new Uri(string.Format(@"http://img.youtube.com/vi/{0}/default.jpg", matches[0].Groups[1].Value), UriKind.RelativeOrAbsolute);
                    return true;
                }
                return false;
            }
            return false;
        }

        public static bool GetVideoServicesPlayerHTML(Uri uri, out string html)
        {
            // Succeeds only for a host containing vimeo.com followed by a numeric path, e.g.
            // vimeo.com/123456 gives id 123456 in a full-size iframe; otherwise html is empty and
            // false is returned.
            if (uri.Host.Contains("vimeo.com"))
            {
                Regex r = new System.Text.RegularExpressions.Regex(@"vimeo.com/([\d]+)", RegexOptions.IgnoreCase);
                MatchCollection matches = r.Matches(uri.ToString());
                if (matches.Count > 0 && matches[0].Groups.Count > 0)
                {
                    var id = matches[0].Groups[1].Value;
                    html = string.Format(@"<iframe src='http://player.vimeo.com/video/{0}' width='100%' height='100%' frameborder='0'></iframe>", id);
                    return true;
                }
            }
            html = string.Empty;
            return false;
        }

        private Stream stream;
        /// <summary>
        /// Shared by every instance: each stream a data-file player opens is added here and removed
        /// when its owner disposes it.
        /// </summary>
        public static List<Stream> OpenStreams;
        void source_Unloaded(object sender, RoutedEventArgs e)
        {
            if (stream != null)
            {
                stream.Dispose();
                MediaPlayer.OpenStreams.Remove(stream);
                stream = null;
            }
        }

        private FrameworkElement GetContentFromSource(object source)
        {
            FrameworkElement element = null;
            string fileName = source as string;
            if (fileName != null)
            {
                var playerElement = new VideoPlayer.Page()
                {
                    Tag = fileName
                };
                playerElement.Loaded += delegate
                {
                    // The file is opened only when the inner page loads, not at construction, so a
                    // player never placed in the tree opens nothing.
                    stream = Storage.OpenDataFileForReading(fileName);
                    OpenStreams.Add(stream);
                    playerElement.SetSource(stream);
                };
                element = playerElement;
                return element;
            }
            try
            {
                // A source that is neither string nor Uri fails this cast, and a null source fails
                // on the next line; both land in the catch below.
                Uri content = (Uri)source;
                if (!content.IsAbsoluteUri || (content.Scheme != "http" && content.Scheme != "https"))
                    throw new Exception(@"Valid source required, you can use a local Uri (eg. 'Video/Video.mp4') or a web Uri (eg. 'http://... .mp4').");

                Uri thumbnail;
                if (GetYoutubeThumbnailUriFromYoutubeUri(content, out thumbnail))
                {
                    // The placeholder shows the thumbnail and keeps the original link as its
                    // Source instead of playing a video page.
                    var mediaPlayerPlaceholder = new MediaPlayerPlaceholder();
                    mediaPlayerPlaceholder.Source = content;
                    mediaPlayerPlaceholder.Thumbnail.Source = new BitmapImage()
                    {
                        UriSource = thumbnail
                    };
                    return mediaPlayerPlaceholder;
                }
                else
                {
                    var videoElement = new VideoPlayer.Page();
                    // Direct web videos get a fixed 256 by 192 page playing from the address.
                    videoElement.Width = 256;
                    videoElement.Height = 192;
                    videoElement.Source = content;
                    element = videoElement;
                }
            }
            catch (Exception ex)
            {
                // After the message, element is still null, so Content ends up null.
                MessageBox.Show(ex.ToString());
            }
            return element;
        }
    }
}
