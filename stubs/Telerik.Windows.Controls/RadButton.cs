// Stand-in for Telerik's RadButton (Telerik RadControls for Silverlight), which can't be had here.
// Written from its only caller, TitleBar.xaml: a clickable button with content, which is what
// Button already does.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A button. Content and Click, the members TitleBar.xaml uses, come from Button.
    /// </summary>
    public class RadButton : Button
    {
    }
}
