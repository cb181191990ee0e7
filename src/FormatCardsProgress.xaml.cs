/*
 * Code-behind for a child window whose content is loaded from its markup by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class FormatCardsProgress : ChildWindow
    {
        public FormatCardsProgress()
        {
            InitializeComponent();
        }
    }
}
