// Stand-in for Telerik's DragVisualCue (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers,
// MainContent_Methods.cs (OnDragQuery) and RadDragAndDropManager.GenerateVisualCue.
using System.Windows.Controls;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// The picture that follows the pointer during a drag: Content shown with ContentTemplate.
    /// </summary>
    public class DragVisualCue : ContentControl
    {
    }
}
