// Stand-in for Telerik's DragDropOptions (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers, the drag
// and drop handlers of MainContent_Methods.cs.
using System.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// The state of one drag, shared by every event the drag raises.
    /// </summary>
    public class DragDropOptions
    {
        /// <summary>
        /// The element being dragged (it allows dragging).
        /// </summary>
        public FrameworkElement Source { get; internal set; }

        /// <summary>
        /// The element under the pointer that allows dropping, or null.
        /// </summary>
        public FrameworkElement Destination { get; internal set; }

        /// <summary>
        /// The stage the drag is at when the event is raised.
        /// </summary>
        public DragStatus Status { get; internal set; }

        /// <summary>
        /// What follows the pointer while dragging; the DragQuery handler sets it. A UIElement is shown.
        /// </summary>
        public object DragCue { get; set; }

        /// <summary>
        /// The data being dragged; the DragQuery handler sets it.
        /// </summary>
        public object Payload { get; set; }

        /// <summary>
        /// The pointer position relative to the application's root visual.
        /// </summary>
        public Point CurrentDragPoint { get; internal set; }
    }
}
