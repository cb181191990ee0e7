using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// The combo box that BrushPickerDropDown's template names Chooser; it keeps the ComboBox
    /// style and behaviour unchanged.
    /// </summary>
    public class ComboBoxEx : ComboBox
    {
    }
}
