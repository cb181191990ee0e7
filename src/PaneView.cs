using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Holds one card face designer in the card view, stretched to the pane's size.
    /// </summary>
    public class PaneView : ContentControl
    {
        public PaneView()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }
    }
}
