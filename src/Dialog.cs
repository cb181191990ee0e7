using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Linq;

namespace USHistoryFlashcards
{
    /// <summary>
    /// This is a base-class for a dialog. Define your xaml code in GetContent(),
    /// and call Show() and Close() as you desire.
    /// </summary>
    public abstract class Dialog
    {
        /// <summary>
        /// Returns the content of the dialog. Please call any other initialization
        /// code for your dialog from this function. Make sure you return the same
        /// object every time you call this method.
        /// </summary>
        protected abstract FrameworkElement GetContent();

        /// <summary>
        /// Shows the dialog box with its content at the given location
        /// </summary>
        public void Show(Point location)
        {
            // Showing an already open dialog throws InvalidOperationException.
            if (IsOpen)
                throw new InvalidOperationException();
            IsOpen = true;
            Location = location;
            Init();
            // Keeps the overlay covering the plug-in while the dialog shows.
            Application.Current.Host.Content.Resized += Content_Resized;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void Close()
        {
            IsOpen = false;
            Application.Current.Host.Content.Resized -= Content_Resized;
            // Close may run before any Show, when no popup exists yet.
            if (popup != null)
                popup.IsOpen = false;
        }

        /// <summary>
        /// This method is automatically called when the user clicks outside
        /// the dialog box. The default implementation does nothing.
        /// </summary>
        protected virtual void OnClickOutside()
        {
            // Nothing happens by default
        }

        Point Location;
        bool IsOpen = false;
        Popup popup;
        Grid grid;
        Canvas overlayCanvas;
        FrameworkElement content;

        void Init()
        {
            // The popup tree is built once, so GetContent is called only on the first Show.
            if (popup == null)
            {
                popup = new Popup();
                grid = new Grid();
                popup.Child = grid;
                overlayCanvas = new Canvas();
                // A transparent brush rather than no background makes the empty canvas
                // hit-testable, so clicks anywhere outside the content reach it.
                overlayCanvas.Background = new SolidColorBrush(Colors.Transparent);
                overlayCanvas.MouseLeftButtonDown += OnOverlayMouseClick;
                grid.Children.Add(overlayCanvas);
                content = GetContent();
                // Top-left alignment makes the margin place the content's corner exactly at
                // Location, e.g. (120, 40) puts it 120 right and 40 down.
                content.HorizontalAlignment = HorizontalAlignment.Left;
                content.VerticalAlignment = VerticalAlignment.Top;
                // The content is added after the overlay so it sits above it; clicks on the
                // content never reach the overlay handlers.
                grid.Children.Add(content);
                overlayCanvas.MouseRightButtonDown += OnOverlayMouseRightClick;
            }
            // Every Show places the content at its own location and sizes the overlay to the
            // plug-in as it is now, which may have been resized while the dialog was closed.
            content.Margin = new Thickness(Location.X, Location.Y, 0, 0);
            UpdateSize();
        }
        void Content_Resized(object sender, EventArgs args)
        {
            UpdateSize();
        }
        void UpdateSize()
        {
            // The grid, and with it the overlay, spans the whole plug-in content area.
            grid.Width = Application.Current.Host.Content.ActualWidth;
            grid.Height = Application.Current.Host.Content.ActualHeight;
            if (overlayCanvas != null)
            {
                overlayCanvas.Width = grid.Width;
                overlayCanvas.Height = grid.Height;
            }
        }
        void OnOverlayMouseClick(object sender, MouseButtonEventArgs args)
        {
            OnClickOutside();
        }
        void OnOverlayMouseRightClick(object sender, MouseButtonEventArgs args)
        {
            // Marking the right-click handled stops Silverlight from showing its own context menu
            // over the dialog.
            args.Handled = true;
            OnClickOutside();
        }
    }
}
