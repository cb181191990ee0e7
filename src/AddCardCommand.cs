/*
 * Always-executable command that ignores its parameter and asks the application's main content to
 * add a card.
 */
using System;
using System.Windows.Input;

namespace USHistoryFlashcards
{
    public class AddCardCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        void RaiseCanExecuteChanged()
        {
            // The local copy keeps an unsubscribe after the null check from leaving null to
            // invoke.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public void Execute(object parameter)
        {
            App.Instance.MainContent.AddCard();
        }
    }
}
