/*
 * Base class for commands that act on one element inside a designer. CanExecute requires both
 * Designer and Element to be set, and subclasses supply the action in OnExecute.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public abstract class AssetCommand : ICommand
    {
        private FrameworkElement mElement;
        private CardFaceDesigner mDesigner;
        public CardFaceDesigner Designer
        {
            get { return mDesigner; }
            set { mDesigner = value; }
        }
        public event EventHandler CanExecuteChanged;

        public FrameworkElement Element
        {
            get { return mElement; }
            set
            {
                if (mElement != value)
                {
                    mElement = value;
                    // Only a change of Element raises CanExecuteChanged; assigning Designer does
                    // not, so command sources see the right state only if the designer is set
                    // before the element.
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return Designer != null && Element != null;
        }

        public void Execute(object parameter)
        {
            OnExecute(parameter);
        }

        protected abstract void OnExecute(object parameter);
    }
}
