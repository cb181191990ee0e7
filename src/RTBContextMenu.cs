using System;
using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Context menu of a card's text box: Cut, Copy and Paste on the box's selection through the
    /// clipboard. A click outside the menu closes it with no choice.
    /// </summary>
    public class RTBContextMenu : Menu
    {
        private RichTextBox _rtb;

        public RTBContextMenu(RichTextBox rtb)
        {
            _rtb = rtb;
            ItemsSource = new string[] { "Cut", "Copy", "Paste" };
            Closed += RTBContextMenu_Closed;
        }

        private void RTBContextMenu_Closed(object sender, EventArgs e)
        {
            switch (SelectedIndex ?? -1)
            {
                case 0:
                    Clipboard.SetText(_rtb.Selection.Text);
                    _rtb.Selection.Text = string.Empty;
                    break;
                case 1:
                    Clipboard.SetText(_rtb.Selection.Text);
                    break;
                case 2:
                    // The pasted text replaces the selection, or goes in at the caret when
                    // nothing is selected.
                    _rtb.Selection.Text = Clipboard.GetText();
                    break;
                default:
                    return;
            }
            _rtb.Focus();
        }
    }
}
