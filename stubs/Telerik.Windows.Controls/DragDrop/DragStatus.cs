// Stand-in for Telerik's DragStatus (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers, the drag
// and drop handlers of MainContent_Methods.cs.
namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// The stage of a drag that a DragDropOptions describes.
    /// </summary>
    public enum DragStatus
    {
        /// <summary>
        /// DragQuery on the source: may this element be dragged?
        /// </summary>
        DragQuery,

        /// <summary>
        /// DragInfo on the source: it was dropped on a destination that accepted it.
        /// </summary>
        DragComplete,

        /// <summary>
        /// DropQuery on the destination: may the dragged element be dropped here?
        /// </summary>
        DropDestinationQuery,

        /// <summary>
        /// DropInfo on the destination: it accepted the drop.
        /// </summary>
        DropPossible,

        /// <summary>
        /// DropInfo on the destination: it refused the drop, or the pointer left it.
        /// </summary>
        DropImpossible,

        /// <summary>
        /// DropInfo on the destination: the dragged element was dropped on it.
        /// </summary>
        DropComplete,

        /// <summary>
        /// DropInfo on the destination: the drag ended without a drop (Escape, a refused drop, or a
        /// drop on the dragged element itself).
        /// </summary>
        DropCancel
    }
}
