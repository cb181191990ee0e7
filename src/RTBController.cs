using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public class RTBController
    {
        private RichTextBox _rtb;

        public RTBController(RichTextBox rtb)
        {
            _rtb = rtb;
            _rtb.MouseLeftButtonDown += new MouseButtonEventHandler(RTB_MouseLeftButtonDown);
            _rtb.MouseRightButtonDown += new MouseButtonEventHandler(RTB_MouseRightButtonDown);
        }

        private void RTB_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // disallow left mouse button
            // otherwise danger of messing up RTB formatting
            e.Handled = true;
        }
        // unfortunately Silverlight doesn't provide RTB context menu
        // so create our own context menu
        private void RTB_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so Silverlight does not show its own context menu over this one.
            e.Handled = true;
            // A new menu is built on every right click, bound to this text box.
            RTBContextMenu contextMenu = new RTBContextMenu(_rtb);
            // Position is taken relative to the root visual so the menu opens under the pointer
            // wherever the text box sits.
            contextMenu.Show(e.GetPosition(Application.Current.RootVisual));
        }
    }
}
