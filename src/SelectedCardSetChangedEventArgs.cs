/*
 * Event data that pairs a CardSet with a flag, set through public setters after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Printing;

namespace USHistoryFlashcards
{
    public class SelectedCardSetChangedEventArgs : EventArgs
    {
        public CardSet CardSet { get; set; }
        /// <summary>
        /// Defaults to false when the sender never sets it.
        /// </summary>
        public bool SelectFirstCard { get; set; }
    }
}
