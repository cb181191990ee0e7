// Stand-in for Telerik's RadWindow (Telerik RadControls for Silverlight), which can't be had here.
// Written from its only caller, MainContent_Events.cs (the Move To... dialog): a modal window built
// on the Silverlight Toolkit's ChildWindow, which shows it centred over the application.
using System;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A modal window. Width, Height, Content and Tag come from ChildWindow. Unlike ChildWindow's,
    /// DialogResult only records the result, so a caller can still set Tag before it calls Close;
    /// Closed is raised once the window has closed, with the window as sender.
    /// </summary>
    public class RadWindow : ChildWindow
    {
        /// <summary>
        /// Where the window opens; ChildWindow always centres it, which is CenterScreen.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation { get; set; }

        /// <summary>
        /// The result the caller gives the window before closing it; setting it does not close it.
        /// </summary>
        public new bool? DialogResult { get; set; }

        /// <summary>
        /// Raised after the window has closed.
        /// </summary>
        public new event EventHandler<WindowClosedEventArgs> Closed;

        /// <summary>
        /// Shows the window modally: the application behind it takes no input until it closes.
        /// </summary>
        public void ShowDialog()
        {
            Show();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            EventHandler<WindowClosedEventArgs> handler = Closed;
            if (handler != null)
            {
                handler(this, new WindowClosedEventArgs());
            }
        }
    }
}
