/*
 * Handles the editor's user actions: adding, deleting, reordering and moving cards between sets,
 * switching the loaded set, formatting the selected rich text box, and starting or ending play.
 * The thumbnail list is bound to observableCardSet, whose CollectionChanged handler copies adds
 * and removes into loadedCardSet. Code that has already updated the set itself detaches that
 * handler around its own list change, so the set is not edited twice. Selection in the thumbnail
 * list feeds UpdateCardSelection, which points both face designers at the selected card's
 * canvases. Play goes through a curtain storyboard whose Completed handler either tears down or
 * builds the PlayControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    partial class MainContent : UserControl
    {
        void BtnExpandStorage_Click(object sender, RoutedEventArgs e)
        {
            ShowStorageBrowser(true);
        }

        void BtnReduceStorage_Click(object sender, RoutedEventArgs e)
        {
            ShowStorageBrowser(false);
        }

        void RootPanel_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete inside a text box only edits its text; elsewhere it deletes the selected cards.
            if (e.Key == Key.Delete && !(e.OriginalSource is TextBox || e.OriginalSource is RichTextBox))
            {
                // Passes the live SelectedItems collection; DeleteCards copies it before removing
                // anything.
                DeleteCardCommand c = Resources["deleteCardCommand"] as DeleteCardCommand;
                c.Execute(ThumbnailList.ListBoxCardThumbnails.SelectedItems);
            }
        }

        /// <summary>
        /// Add a new card to the end of the spaced loadedCardSet.
        /// </summary>
        public void AddCard(Card card)
        {
            // The handler is detached, so this add only changes the displayed list and is not
            // copied into loadedCardSet.
            observableCardSet.CollectionChanged -= cardCollection_CollectionChanged;
            observableCardSet.Add(card);
            observableCardSet.CollectionChanged += cardCollection_CollectionChanged;
        }

        /// <summary>
        /// Add a new card to the end of the spaced loadedCardSet.
        /// </summary>
        public void AddCard()
        {
            // Creates a card in the loaded set and shows it selected, unless the whole library
            // already holds 40 or more cards; in that case the TrialMode window opens and nothing
            // is added.
            int cardCount, maxCards;

            cardCount = StorageBrowser.TotalCardCount;
            maxCards = 40;

            if (cardCount >= maxCards)
            {
                TrialMode trialWindow = new TrialMode();
                trialWindow.Show();
                return;
            }

            Card card = loadedCardSet.AddCard();

            // loadedCardSet.AddCard has already put the card in the set, so the handler is
            // detached to keep this list add from inserting it into the set a second time.
            observableCardSet.CollectionChanged -= cardCollection_CollectionChanged;
            observableCardSet.Add(card);
            observableCardSet.CollectionChanged += cardCollection_CollectionChanged;

            // Select the card after the "new card" event has returned.
            Dispatcher.BeginInvoke(() =>
            {
                this.ThumbnailList.ListBoxCardThumbnails.SelectedItem = card;
                this.ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(card);
            });
        }

        /// <summary>
        /// Delete a spaced card
        /// </summary>
        public void DeleteCards(IList cards)
        {
            // Nothing changes unless the user confirms with OK; the message shows how many cards
            // are selected.
            if (MessageBox.Show(string.Format("Do you want to delete the selected {0} item(s)?", cards.Count), "Confirm Delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Copied first because cards may be the list's own SelectedItems, which shrinks as
                // cards are removed.
                List<Card> cardsToDelete = new List<Card>(cards.Cast<Card>());

                // Detached during the loop so the list does not run its selection handler card by
                // card; the selection is settled once after the loop.
                this.ThumbnailList.ListBoxCardThumbnails.SelectionChanged -= ThumbnailList.ListBoxCardThumbnails_SelectionChanged;

                foreach (Card card in cardsToDelete)
                {
                    loadedCardSet.RemoveCard(card);
                    // The set was already updated on the line above, so the handler is detached to
                    // keep RemoveCard from running twice for this card.
                    observableCardSet.CollectionChanged -= cardCollection_CollectionChanged;
                    observableCardSet.Remove(card);
                    observableCardSet.CollectionChanged += cardCollection_CollectionChanged;
                }

                this.ThumbnailList.ListBoxCardThumbnails.SelectionChanged += ThumbnailList.ListBoxCardThumbnails_SelectionChanged;
                // With nothing selected any more, this selects the card now at the old index, or
                // the last card.
                UpdateCardSelection();
                UpdateCardIndexes();
            }
        }

        /// <summary>
        /// Moves each selected card one place down, bottom-most first, so a moved card never lands
        /// on a slot that another selected card has yet to leave. Example: cards at 2 and 3 of
        /// five: 3 is removed and re-added at the end (index 4), then 2 is inserted at 3. If the
        /// bottom-most selected card is already last, nothing moves.
        /// </summary>
        void MoveCardsDown()
        {
            if (ThumbnailList.SelectedCard != null)
            {
                Card[] cardsToMove = new Card[ThumbnailList.SelectedCards.Count];
                ThumbnailList.SelectedCards.CopyTo(cardsToMove, 0);
                SortCardsByIndex(cardsToMove, true);

                int index = observableCardSet.IndexOf(cardsToMove[0]);
                if (index == observableCardSet.Count - 1)
                {
                    return;
                }

                foreach (Card card in cardsToMove)
                {
                    index = observableCardSet.IndexOf(card);
                    // The handler stays attached here, so Remove takes the card out of
                    // loadedCardSet and the Insert or Add below puts it back into the set at its
                    // new index.
                    observableCardSet.Remove(card);

                    // When the new slot is past the end of the shortened list, the card is
                    // appended.
                    if (index + 1 == observableCardSet.Count)
                    {
                        observableCardSet.Add(card);
                    }
                    else
                    {
                        observableCardSet.Insert(index + 1, card);
                    }
                }

                // Re-select the previously selected cards.
                ThumbnailList.SelectedCards = cardsToMove;
            }
        }

        /// <summary>
        /// Sorts the cards by their index in the card set, optionally reversing the result.
        /// </summary>
        void SortCardsByIndex(Card[] cards, bool reverse)
        {
            // Bubble sort on Card.Index, repeating passes until one makes no swap; the array is
            // sorted in place, ascending, and reverse gives the descending order that
            // MoveCardsDown needs.
            bool swapped;

            do
            {
                swapped = false;

                for (int i = 0; i < cards.Count() - 1; i++)
                {
                    if (cards[i].Index > cards[i + 1].Index)
                    {
                        Card temp = cards[i];
                        cards[i] = cards[i + 1];
                        cards[i + 1] = temp;
                        swapped = true;
                    }
                }
            }
            while (swapped);

            if (reverse)
            {
                Array.Reverse(cards);
            }
        }

        /// <summary>
        /// Moves each selected card one place up, top-most first, so cards at 1 and 2 end at 0 and
        /// 1. Nothing moves when the top-most selected card is already at index 0, which also keeps
        /// Insert from being given -1.
        /// </summary>
        void MoveCardsUp()
        {
            if (ThumbnailList.SelectedCard != null)
            {
                Card[] cardsToMove = new Card[ThumbnailList.SelectedCards.Count];
                ThumbnailList.SelectedCards.CopyTo(cardsToMove, 0);
                SortCardsByIndex(cardsToMove, false);

                int index = observableCardSet.IndexOf(cardsToMove[0]);
                if (index == 0)
                {
                    return;
                }

                foreach (Card card in cardsToMove)
                {
                    index = observableCardSet.IndexOf(card);
                    observableCardSet.Remove(card);
                    observableCardSet.Insert(index - 1, card);
                }

                // Re-select the previously selected cards.
                ThumbnailList.SelectedCards = cardsToMove;
            }
        }

        /// <summary>
        /// Lets every card shown in the thumbnail list refresh its index.
        /// </summary>
        void UpdateCardIndexes()
        {
            // Queued on the dispatcher, so it runs after the current collection change has
            // finished; each container's content is cast to Card, so the list must hold only
            // cards.
            Dispatcher.BeginInvoke(() =>
            {
                foreach (ListBoxItem item in ThumbnailList.ListBoxCardThumbnails.GetContainers())
                {
                    (item.Content as Card).UpdateIndex();
                }
            });
        }

        /// <summary>
        /// Displays the storage browser
        /// </summary>
        void ShowStorageBrowser(bool show)
        {
            // Expanding restores the width saved by the last collapse; before any collapse the
            // saved width has no value, so a collapse must come first.
            if (show)
            {
                if (StorageBrowser != null)
                {
                    ColumnDefinitionStorage.Width = new GridLength(storageListColumnWidthRestore.Value, GridUnitType.Pixel);
                    GridSplitter.Visibility = Visibility.Visible;
                }
            }
            else
            {
                storageListColumnWidthRestore = ColumnDefinitionStorage.Width.Value;
                ColumnDefinitionStorage.Width = new GridLength(0, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles the event specifying which card loadedCardSet to display data from in the designer.
        /// </summary>
        void SelectedCardSetChanged(object sender, SelectedCardSetChangedEventArgs e)
        {
            SelectCardSet(e.CardSet, e.SelectFirstCard);
        }

        /// <summary>
        /// Only one set carries IsLoaded at a time: the previous set is cleared before the new one
        /// is marked. A null cardSet unloads everything, and UpdateSelectedCardSet then shows the
        /// placeholder.
        /// </summary>
        void SelectCardSet(CardSet cardSet, bool selectFirstCard)
        {
            if (loadedCardSet != null)
            {
                loadedCardSet.IsLoaded = false;
            }

            loadedCardSet = cardSet;

            if (loadedCardSet != null)
            {
                loadedCardSet.IsLoaded = true;
            }

            UpdateSelectedCardSet(selectFirstCard);
        }

        /// <summary>
        /// If anything happens to the cardset in our collection, we need to 
        /// update the storage collection to reflect that change.
        /// </summary>
        void cardCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove reach the set, and Remove returns early, so indexes are
            // refreshed only after an add. A move uses both: the remove drops the card from the
            // set and the insert re-adds it at NewStartingIndex.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is copied into the set, at the index it got in the
                    // list.
                    loadedCardSet.AddCardToCacheManually(e.NewItems[0] as Card, e.NewStartingIndex, false);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    loadedCardSet.RemoveCard(e.OldItems[0] as Card);
                    return;
                case NotifyCollectionChangedAction.Replace:
                    return;
                default:
                    return;
            }

            UpdateCardIndexes();
        }

        /// <summary>
        /// Updates the storage object, then loads the card info for the specified loadedCardSet for the designer.
        /// </summary>
        void UpdateSelectedCardSet(bool selectFirstCard)
        {
            // Rebuilds the list binding for the loaded set. The old collection is unhooked so it
            // can no longer write into any set, and a new collection copied from the set's cards
            // is hooked. With no loaded set, the items source becomes null.
            IList<Card> cards;

            if (loadedCardSet != null)
                cards = loadedCardSet.Cards;
            else
                cards = null;

            selectedCardIndex = null;

            // Held only while the items source changes; UpdateCardSelection reads it.
            spaceCardCollectionChangedLockout = true;

            if (observableCardSet != null)
            {
                observableCardSet.CollectionChanged -= cardCollection_CollectionChanged;
                observableCardSet = null;
            }

            if (cards != null)
            {
                observableCardSet = new ObservableCollection<Card>(cards);
                observableCardSet.CollectionChanged += cardCollection_CollectionChanged;
            }

            ThumbnailList.ListBoxCardThumbnails.ItemsSource = observableCardSet;

            spaceCardCollectionChangedLockout = false;

            // Runs later on the list's dispatcher, after this method and the rebinding have
            // finished; with selectFirstCard false, the list only scrolls to whatever it already
            // has selected.
            ThumbnailList.ListBoxCardThumbnails.Dispatcher.BeginInvoke(() =>
            {
                if (selectFirstCard)
                {
                    ThumbnailList.ListBoxCardThumbnails.SelectedItem = (cards != null && cards.Count > 0) ? cards.First() : null;
                }

                ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(ThumbnailList.ListBoxCardThumbnails.SelectedItem);
            });

            (Resources["thumbnailConverter"] as CardThumbnailItemIndexConverter).Cards = cards;

            // Show the placeholder if no card set is selected.
            CardSetPlaceholder.Visibility = (loadedCardSet != null) ? Visibility.Collapsed : Visibility.Visible;
            CardEditPanel.Visibility = (loadedCardSet != null) ? Visibility.Visible : Visibility.Collapsed;

            UpdateLoadedCardSetPath(loadedCardSet);
        }

        /// <summary>
        /// Selects the actual designer we are playing around in at the moment.
        /// </summary>
        void UpdateSelectedDesigner(CardFaceDesigner newDesigner)
        {
            // When the face changes, the old face's selection is cleared, so only one face shows a
            // selected element.
            if (selectedDesigner != newDesigner)
            {
                if (selectedDesigner != null)
                {
                    selectedDesigner.SelectedElement = null;
                }

                selectedDesigner = newDesigner;
            }
        }

        /// <summary>
        /// This selects a card for editing based on index.
        /// </summary>
        public void UpdateCardSelection()
        {
            Card card;
            int selectedCount;

            IList<Card> cards;

            card = ThumbnailList.ListBoxCardThumbnails.SelectedItem as Card;
            selectedCount = ThumbnailList.ListBoxCardThumbnails.SelectedItems.Count;

            (Resources["deleteCardCommand"] as DeleteCardCommand).SelectedCards = ThumbnailList.ListBoxCardThumbnails.SelectedItems;

            // With a selection, the index is remembered and both designers edit the faces of the
            // first selected card.
            if (selectedCount > 0)
            {
                selectedCardIndex = ThumbnailList.ListBoxCardThumbnails.SelectedIndex;

                CardViewPlaceholder.Visibility = Visibility.Collapsed;
                CardView.Visibility = Visibility.Visible;

                DesignerFront.Canvas = card.FrontFace.Canvas;
                DesignerBack.Canvas = card.BackFace.Canvas;
            }
            else
            {
                // Without a selection, the designers are emptied and a replacement is chosen from
                // loadedCardSet.Cards: the card now at the remembered index, or the last card when
                // that index is past the end. Example: deleting the last of five cards (index 4)
                // leaves four, so ElementAtOrDefault(4) is null and the card at index 3 is
                // selected.
                DesignerFront.Canvas = null;
                DesignerBack.Canvas = null;

                if (loadedCardSet != null)
                {
                    cards = loadedCardSet.Cards;
                }
                else
                {
                    cards = null;
                }

                // During a set change, or when the set has no cards, the placeholder is shown
                // instead of selecting anything.
                if (spaceCardCollectionChangedLockout || cards == null || cards.Count == 0)
                {
                    CardViewPlaceholder.Visibility = Visibility.Visible;
                    CardView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Card nextCard = selectedCardIndex.HasValue ? cards.ElementAtOrDefault(selectedCardIndex.Value) : null;
                    if (nextCard == null)
                    {
                        ThumbnailList.ListBoxCardThumbnails.SelectedItem = cards.Last();
                    }
                    else
                    {
                        ThumbnailList.ListBoxCardThumbnails.SelectedItem = nextCard;
                    }
                }
            }
        }

        public void UpdateLoadedCardSetPath(CardSet cardSet)
        {
            // Shows the loaded set in the main page's title bar, and hides that panel when no set
            // is loaded.
            App.Instance.MainPage.TitleBar.PanelLoadedCardSetPath.Visibility = cardSet != null ? Visibility.Visible : Visibility.Collapsed;
            App.Instance.MainPage.TitleBar.TxtBlockTitlebarLabel.DataContext = cardSet;
        }

        void selectedRichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdatePropertySettings();
        }

        void CBoxFontColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectedDesigner != null)
            {
                RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    // AddedItems[0] is cast to Brush, so the combo box items must be brushes;
                    // focus goes back to the text box afterward.
                    rtb.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, (Brush)e.AddedItems[0]);
                    rtb.Focus();
                }
            }
        }

        void RBtnCosmeticTextSmaller_Click(object sender, RoutedEventArgs e)
        {
        }

        void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Source = new Uri("http://media.example/placeholder");
            (sender as MediaElement).Play();
        }

        void RBtnCosmeticTextBigger_Click(object sender, RoutedEventArgs e)
        {
        }

        void CardBackFacePane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSelectedDesigner(DesignerBack);
        }

        private void CardFrontPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetFrontClip(e.NewSize);
        }

        private void CardBackFacePane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetBackClip(e.NewSize);
        }

        private void TextBlockCardViewPlaceholder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AddCard();
        }

        void CardFrontPane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSelectedDesigner(DesignerFront);
        }

        void BtnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            BrowseForFile("FILE_FILTER|*.*");
        }

        private void StoryboardHideStorage_Completed(object sender, EventArgs e)
        {

        }

        private void StoryboardShowStorage_Completed(object sender, EventArgs e)
        {

        }

        private void GridSplitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        void DesignerFront_FilesDropped(object sender, DragEventArgs e)
        {
            Designer_FilesDropped(sender as CardFaceDesigner, e);
        }

        void DesignerBack_FilesDropped(object sender, DragEventArgs e)
        {
            Designer_FilesDropped(sender as CardFaceDesigner, e);
        }

        private void RBoxBrushPicker_SelectedBrushChanged(object sender, SelectedBrushEventArgs e)
        {
            if (selectedDesigner != null)
            {
                RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    // As in CBoxFontColors_SelectionChanged, except that the focus call is queued
                    // on the dispatcher instead of made at once.
                    rtb.Selection.ApplyPropertyValue(TextElement.ForegroundProperty, e.SelectedBrush);
                    Dispatcher.BeginInvoke(() => { rtb.Focus(); });
                }
            }
        }

        private void ColorPicker_DropDownClosed(object sender, EventArgs e)
        {
            if (selectedDesigner == null)
                return;
            RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
            if (rtb != null)
            {
                Dispatcher.BeginInvoke(() => { rtb.Focus(); });
            }
        }

        private void cmbFonts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected ComboBoxItem's Tag holds the font family name as a string.
            SetTextFont(new FontFamily((string)(e.AddedItems[0] as ComboBoxItem).Tag));
        }

        private void cmbFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips changes that only clear the selection; SelectedValue must unbox to double.
            if (e.AddedItems.Count > 0)
            {
                SetTextFontSize((double)cmbFontSizes.SelectedValue);
            }
        }

        private void btnBold_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's new checked state decides the weight, and a null IsChecked counts as
            // unchecked; the same rule applies to italic and underline.
            ApplyToSelection(TextElement.FontWeightProperty, btnBold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal);
        }

        private void btnItalic_Click(object sender, RoutedEventArgs e)
        {
            ApplyToSelection(TextElement.FontStyleProperty, btnItalic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal);
        }

        private void btnUnderline_Click(object sender, RoutedEventArgs e)
        {
            // Silverlight removes the underline when the value is null.
            ApplyToSelection(Inline.TextDecorationsProperty, btnUnderline.IsChecked == true ? TextDecorations.Underline : null);
        }

        /// <summary>
        /// Applies a text property to the selection of the selected text box, as SetTextFont does,
        /// and gives the text box the focus back.
        /// </summary>
        void ApplyToSelection(DependencyProperty property, object value)
        {
            if (selectedDesigner != null)
            {
                RichTextBox rtb = selectedDesigner.SelectedElement as RichTextBox;
                if (rtb != null)
                {
                    rtb.Selection.ApplyPropertyValue(property, value);
                    rtb.Focus();
                }
            }
        }

        void BtnMoveCard_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal window showing the same items as the storage tree. OK stores the
            // chosen tree item in the window's Tag and closes it; RadWndMoveCard_Closed then moves
            // the selected cards if that item is a CardSet.
            Telerik.Windows.Controls.RadWindow radWnd = new Telerik.Windows.Controls.RadWindow() { Width = 400, Height = 600 };
            radWnd.Closed += RadWndMoveCard_Closed;
            radWnd.WindowStartupLocation = Telerik.Windows.Controls.WindowStartupLocation.CenterScreen;

            Grid grid = new Grid();
            radWnd.Content = grid;

            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            TreeView tv = new TreeView();
            tv.ItemsSource = StorageBrowser.TreeViewStorage.ItemsSource;
            tv.ItemContainerStyle = (Style)Application.Current.Resources["TreeViewItemStyleSpacing"];
            tv.ItemTemplate = (DataTemplate)Application.Current.Resources["CardSetTemplate"];
            grid.Children.Add(tv);

            Button btn = new Button() { Content = "OK", HorizontalAlignment = HorizontalAlignment.Center };

            btn.Click += (s1, e1) =>
            {
                radWnd.DialogResult = true;
                radWnd.Tag = tv.SelectedItem;
                radWnd.Close();
            };

            Grid.SetRow(btn, 1);
            grid.Children.Add(btn);

            radWnd.ShowDialog();
        }

        void RadWndMoveCard_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            // Closing without OK leaves Tag null, and choosing an item that is not a card set also
            // gives null; in both cases nothing moves.
            CardSet set = (sender as FrameworkElement).Tag as CardSet;

            if (set != null)
            {
                // Copied first because removing cards from the list changes the selection.
                Card[] move = new Card[ThumbnailList.SelectedCards.Count];
                ThumbnailList.SelectedCards.CopyTo(move, 0);

                foreach (Card card in move)
                {
                    loadedCardSet.RemoveCard(card);
                    // The set edits are done by hand here, so the list handler is detached to keep
                    // it from removing the card from loadedCardSet a second time.
                    observableCardSet.CollectionChanged -= cardCollection_CollectionChanged;
                    observableCardSet.Remove(card);

                    // Appended after the target set's current last card; the card's CardSet is
                    // then pointed at its new set.
                    set.AddCardToCacheManually(card, set.Cards.Count(), true);
                    card.CardSet = set;

                    observableCardSet.CollectionChanged += cardCollection_CollectionChanged;
                    UpdateCardIndexes();
                }
            }
        }

        void BtnMoveCardDown_Click(object sender, RoutedEventArgs e)
        {
            MoveCardsDown();
        }

        void BtnMoveCardUp_Click(object sender, RoutedEventArgs e)
        {
            MoveCardsUp();
        }

        void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            StartPlay(PlayMode.Single);
        }

        /// <summary>
        /// Ending play also just closes the curtain; in the Completed handler, IsPlaying decides
        /// which way to switch.
        /// </summary>
        void BtnEndPlay_Click(object sender, RoutedEventArgs e)
        {
            StoryboardCurtainIn.Begin();
        }

        public void StartPlay(PlayMode mode)
        {
            // Saves, records the mode and closes the curtain; the switch into play happens in
            // StoryboardCurtainIn_Completed.
            App.Instance.Save(false);

            playMode = mode;
            StoryboardCurtainIn.Begin();
        }

        void StoryboardCurtainIn_Completed(object sender, EventArgs e)
        {
            // Ending play: the timers stop, settings are saved, the control is unhooked and
            // removed, then the thumbnail stats refresh and the app saves again.
            if (IsPlaying)
            {
                playControl.StopTimers();
                Settings.Instance.Save();

                playControl.BtnEndPlay.Click -= BtnEndPlay_Click;
                App.Instance.MainPage.MainContainer.Children.Remove(playControl);
                playControl = null;

                ThumbnailList.UpdateSpacedCardStats();
                App.Instance.Save(false);
            }
            else
            {
                // Starting play: the sets come from the loaded set alone, from the sets selected
                // in the storage browser, or from all sets, depending on playMode.
                List<CardSet> setsToPlay = new List<CardSet>();

                switch (playMode)
                {
                    case PlayMode.Single:
                        setsToPlay.Add(loadedCardSet);
                        break;
                    case PlayMode.Selected:
                        setsToPlay = this.StorageBrowser.GetSelectedCardSets();
                        break;
                    case PlayMode.All:
                        setsToPlay = this.StorageBrowser.GetAllCardSets();
                        break;
                }

                playControl = new PlayControl();
                App.Instance.MainPage.MainContainer.Children.Insert(1, playControl);
                playControl.BtnEndPlay.Click += BtnEndPlay_Click;

                playControl.SetCardSets(setsToPlay);
                playControl.Focus();
            }

            // Runs in both branches and reopens the curtain over whichever view is now in place.
            StoryboardCurtainOut.Begin();
        }
    }
}
