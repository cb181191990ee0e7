using System.Windows.Controls;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Inserts the symbol text passed as parameter at the selection of the selected text box,
    /// replacing any selected text.
    /// </summary>
    public class InsertSymbolCommand : AssetCommand
    {
        protected override void OnExecute(object parameter)
        {
            RichTextBox rtb = Element as RichTextBox;
            rtb.Selection.Text = parameter as string;
            rtb.Focus();
        }
    }
}
