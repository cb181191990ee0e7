// Stand-in for Telerik's DragDropEventArgs (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers, the drag
// and drop handlers of MainContent_Methods.cs.
using System;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Arguments of the DragInfo and DropInfo events. The event goes from the element it is raised
    /// on up the visual tree until a handler sets Handled.
    /// </summary>
    public class DragDropEventArgs : EventArgs
    {
        public DragDropEventArgs(DragDropOptions options)
        {
            Options = options;
        }

        /// <summary>
        /// The state of the drag.
        /// </summary>
        public DragDropOptions Options { get; private set; }

        /// <summary>
        /// Set by a handler to stop the event going further up the visual tree.
        /// </summary>
        public bool Handled { get; set; }
    }
}
