/*
 * Code-behind for a control built entirely from its markup.
 */
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public partial class SpacedCardStats : UserControl
    {
        public SpacedCardStats()
        {
            InitializeComponent();
        }
    }
}
