// Stand-in for Telerik's WindowStartupLocation (Telerik RadControls for Silverlight), which can't be
// had here. Written from its only caller, MainContent_Events.cs (the Move To... dialog).
namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Where a RadWindow opens.
    /// </summary>
    public enum WindowStartupLocation
    {
        /// <summary>
        /// Centred over the application.
        /// </summary>
        CenterScreen
    }
}
