/*
 * Exposes a static Attach entry point that accepts a Popup.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace USHistoryFlashcards
{
    public static class PopupMenuService
    {
        public static void Attach(Popup popup)
        {
        }
    }
}
