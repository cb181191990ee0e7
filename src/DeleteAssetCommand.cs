/*
 * Removes the command's current element from its designer when executed.
 */
namespace USHistoryFlashcards
{
    public class DeleteAssetCommand : AssetCommand
    {
        protected override void OnExecute(object parameter)
        {
            Designer.RemoveElement(Element);
        }
    }
}
