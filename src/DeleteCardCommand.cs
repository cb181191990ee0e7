/*
 * Deletes cards through the application's main content; SelectedCards only decides whether it can
 * run, and the cards deleted come from the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections;

namespace USHistoryFlashcards
{
    public class DeleteCardCommand : ICommand
    {
        IList selectedCards;
        public IList SelectedCards
        {
            get { return selectedCards; }
            set
            {
                // Only a new list reference raises CanExecuteChanged so bound controls requery;
                // adding to or removing from the same list raises nothing.
                if (selectedCards != value)
                {
                    selectedCards = value;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return (SelectedCards != null);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            App.Instance.MainContent.DeleteCards(parameter as IList);
        }
    }
}
