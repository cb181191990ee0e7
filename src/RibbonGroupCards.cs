/*
 * Code-behind for a ribbon group whose content is loaded from its markup by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class RibbonGroupCards : UserControl
    {
        public RibbonGroupCards()
        {
            InitializeComponent();
        }
    }
}
