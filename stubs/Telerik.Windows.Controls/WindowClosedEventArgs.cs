// Stand-in for Telerik's WindowClosedEventArgs (Telerik RadControls for Silverlight), which can't be
// had here. Written from its only caller, MainContent_Events.cs, whose Closed handler reads the
// window (the sender) and nothing of the arguments.
using System;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Arguments of RadWindow.Closed.
    /// </summary>
    public class WindowClosedEventArgs : EventArgs
    {
    }
}
