// Stand-in for Telerik's DragDropQueryEventArgs (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers, the drag
// and drop handlers of MainContent_Methods.cs.
namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Arguments of the DragQuery and DropQuery events: a handler answers in QueryResult.
    /// </summary>
    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(DragDropOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// True lets the drag start (DragQuery) or the drop happen (DropQuery); false or no answer
        /// refuses it.
        /// </summary>
        public bool? QueryResult { get; set; }
    }
}
