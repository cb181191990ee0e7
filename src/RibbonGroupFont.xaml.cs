/*
 * Code-behind whose constructor loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public partial class RibbonGroupFont : UserControl
    {
        public RibbonGroupFont()
        {
            InitializeComponent();
        }
    }
}
