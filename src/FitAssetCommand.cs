/*
 * Moves the element to its parent's origin and gives it the parent's size, then rebuilds the
 * designer's thumbnail and selection box.
 */
using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public class FitAssetCommand : AssetCommand
    {
        protected override void OnExecute(object parameter)
        {
            FrameworkElement parentElement = Element.Parent as FrameworkElement;
            Canvas.SetLeft(Element, 0);
            Canvas.SetTop(Element, 0);

            // The parent must be a FrameworkElement with explicit Width and Height.
            Element.Width = parentElement.Width;
            Element.Height = parentElement.Height;

            Designer.BuildThumbnail();
            Designer.UpdateSelectedElement();
        }
    }
}
