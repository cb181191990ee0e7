/*
 * Runs a flashcard player that shows one card face at a time, flips cards with a two-part
 * storyboard, and grades them in one of two modes chosen by Settings.Instance.PlayMode. In the
 * right/wrong mode each card has a Status string; in the spaced mode cards are scheduled through
 * EF, IV, Iteration and view dates. SetCardSets flattens the given sets into cards, and each
 * rebuild fills cardIndexList with positions into cards, grouped by category. SetCard and
 * ShowCardFace draw the card at curCard, and buttons, keys, the answer dialog and two
 * DispatcherTimers all lead into the grade handlers, which update the card, refresh the counts and
 * move on. cardTimer is non-null only during auto-play, and the handlers check it to decide
 * whether reaching the last card ends playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Browser;


namespace USHistoryFlashcards
{
    public partial class PlayControl : UserControl
    {
        /// <summary>
        /// Every card from every set passed to SetCardSets, in set order. cardIndexList holds
        /// positions into this list.
        /// </summary>
        List<Card> cards;
        /// <summary>
        /// Play order as positions into cards. The Create methods rebuild it, and the grade
        /// handlers remove entries from it while the user works through it.
        /// </summary>
        private List<int> cardIndexList;
        /// <summary>
        /// A position in cardIndexList, not in cards. SetCard sets it to -1 when the list is empty,
        /// and every handler returns early on -1.
        /// </summary>
        private int curCard;
        /// <summary>
        /// Non-null only while auto-play runs. StartProgressBarTimer creates a new one each time,
        /// and StopProgressBarTimer nulls it. Handlers test it for null to tell whether playback is
        /// running.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer cardTimer;
        /// <summary>
        /// Created once in the constructor and reused by every play run until StopTimers releases
        /// it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer clockTimer;
        /// <summary>
        /// Set only by UpdateCountsMixed. The correct and incorrect handlers read it right after
        /// UpdateCounts to spot that no new cards remain.
        /// </summary>
        private int totalNewCards;
        private int totalMissedCards;
        private int totalCorrectCards;
        /// <summary>
        /// One dialog instance is reused for every go-to request, so its Closed handler must be
        /// attached and removed each time.
        /// </summary>
        GotoCardDialog gotoDialog;

        public PlayControl()
        {
            InitializeComponent();

            cards = new List<Card>();

            // The clock ticks once a second; the progress bar runs from 0 to AdvanceDelay.
            clockTimer = new System.Windows.Threading.DispatcherTimer() { Interval = new TimeSpan(0, 0, 1) };
            clockTimer.Tick += new EventHandler(ProgressBarTimer_Tick);

            gotoDialog = new GotoCardDialog();

            // A UserControl is no tab stop by default, so it could not take the focus the keys need.
            IsTabStop = true;
            KeyDown += new KeyEventHandler(PlayControl_KeyDown);

            // Binding the delay box to Settings means that editing it changes AdvanceDelay and
            // raises PropertyChanged, which restarts the timers below while playing.
            TxtAdvanceDelay.DataContext = Settings.Instance;
            Settings.Instance.PropertyChanged += new PropertyChangedEventHandler(Settings_PropertyChanged);

            // Attached after InitializeComponent so the initial SelectedIndex does not raise it.
            cbPlaySelection.SelectionChanged += new SelectionChangedEventHandler(cbPlaySelection_SelectionChanged);

            // Each mode shows only its own panels: PlayMode true is right/wrong, false is spaced.
            Visibility normal = Settings.Instance.PlayMode ? Visibility.Visible : Visibility.Collapsed;
            Visibility spaced = Settings.Instance.PlayMode ? Visibility.Collapsed : Visibility.Visible;
            spNormalViewSelection.Visibility = normal;
            spNormalButtons.Visibility = normal;
            spSpacedButtons.Visibility = spaced;
            spReview.Visibility = spaced;
        }

        /// <summary>
        /// Registered with null as its default. Its change callback has an empty body, so setting
        /// the property only stores the value.
        /// </summary>
        public static readonly DependencyProperty CardFaceCanvasProperty =
            DependencyProperty.Register("CardFaceCanvas", typeof(Canvas), typeof(PlayControl), new PropertyMetadata(null, OnCardFaceChanged));

        public Canvas CardFaceCanvas
        {
            get { return GetValue(CardFaceCanvasProperty) as Canvas; }
            set { SetValue(CardFaceCanvasProperty, value); }
        }

        private static void OnCardFaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stops both timers and drops their references. After this call clockTimer stays null for
        /// the rest of the control's life.
        /// </summary>
        public void StopTimers()
        {
            if (cardTimer != null){
                cardTimer.Stop();
                cardTimer = null;
            }

            if (clockTimer != null) {
                clockTimer.Stop();
                clockTimer = null;
            }
        }

        /// <summary>
        /// Maps keys onto the same handlers the buttons use, passing nulls because those handlers
        /// ignore sender and args. Mixed-mode handlers return at once in spaced mode and the
        /// reverse, so C/M/W work only in right/wrong mode and F/O/G/E only in spaced mode.
        /// </summary>
        private void PlayControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Ctrl:
                    FlipButton_Click(null, null);
                    break;

                case Key.Left:
                    btnPrev_Click(null, null);
                    break;

                case Key.Right:
                    btnNext_Click(null, null);
                    break;

                case Key.Up:
                case Key.C:
                    BtnCorrect_Click(null, null);
                    break;

                case Key.Down:
                case Key.M:
                case Key.W:
                    BtnIncorrect_Click(null, null);
                    break;

                case Key.F:
                    BtnFail_Click(null, null);
                    break;

                case Key.O:
                    BtnOK_Click(null, null);
                    break;

                case Key.G:
                    BtnGood_Click(null, null);
                    break;

                case Key.E:
                    BtnExcellent_Click(null, null);
                    break;

                default:
                    // Unmapped keys return before Handled is set, so they keep routing to other
                    // elements.
                    return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Each card gets a new cardTimer with AdvanceDelay seconds. The bar's maximum equals that
        /// delay and clockTimer adds 1 each second, so the bar fills once per tick. For example, a
        /// delay of 5 gives a bar that counts 0 to 5.
        /// </summary>
        private void StartProgressBarTimer()
        {
            ProgressBarClock.Visibility = Visibility.Visible;
            ImgPlay.Source = new BitmapImage(new Uri("Images/pause.png", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "Pause");

            cardTimer = new System.Windows.Threading.DispatcherTimer() { Interval = new TimeSpan(0, 0, Settings.Instance.AdvanceDelay) };
            cardTimer.Tick += new EventHandler(cardTimer_Tick);
            cardTimer.Start();

            ProgressBarClock.Maximum = Settings.Instance.AdvanceDelay;
            ProgressBarClock.Value = 0;
            clockTimer.Start();
        }

        /// <summary>
        /// Restores the play icon and stops both timers, then rebuilds the play list.
        /// </summary>
        private void StopProgressBarTimer()
        {
            ImgPlay.Source = new BitmapImage(new Uri("Images/play.png", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(btnPlay, "Play");
            ProgressBarClock.Visibility = Visibility.Collapsed;

            // clockTimer is stopped only here, inside the cardTimer check, so a call made when not
            // playing leaves it as it is.
            if (cardTimer != null)
            {
                cardTimer.Stop();
                cardTimer = null;
                clockTimer.Stop();
            }

            // Stopping playback rebuilds the list, so any shuffle and removals made while playing
            // are discarded. curCard then points again at the card on screen, which the next
            // answer grades; a card the new list lacks gives way to its first card.
            int shownCard = curCard >= 0 && curCard < cardIndexList.Count ? cardIndexList[curCard] : -1;
            ResetCollections();
            UpdateCounts();
            // IndexOf returns -1 when the shown card is absent from the rebuilt list, which the
            // check below handles.
            curCard = cardIndexList.IndexOf(shownCard);
            if (curCard < 0)
            {
                SetCard(0);
                return;
            }
            TxtCardIndex.Text = (curCard + 1).ToString();
            TxtCardCount.Text = cardIndexList.Count.ToString();
        }

        /// <summary>
        /// Replaces the whole card list. A Card instance that appears in two sets is added twice,
        /// but the Create methods look it up with IndexOf, which always finds the first match, so
        /// its first position would be listed twice.
        /// </summary>
        public void SetCardSets(List<CardSet> cardSets)
        {
            cards.Clear();

            foreach (CardSet set in cardSets)
            {
                foreach (Card card in set.Cards)
                {
                    cards.Add(card);
                }
            }

            DataContext = cards;

            // The play list must exist before SetCard, which reads it. The counts do not depend on
            // it.
            this.ResetCollections();
            UpdateCounts();
            SetCard(0);
            
        }

        private void UpdateCounts()
        {
            if (Settings.Instance.PlayMode)
                UpdateCountsMixed();
            else
                UpdateCountsSpaced();
        }

        private void UpdateCountsMixed()
        {
            // Statuses are compared as exact, case-sensitive strings. A status other than these
            // three adds to none of the counts.
            totalNewCards = cards.Where(card => (card.Status == "new")).Count();
            totalMissedCards = cards.Where(card => (card.Status == "missed")).Count();
            totalCorrectCards = cards.Where(card => (card.Status == "correct")).Count();

            txtNew.Text = totalNewCards.ToString();
            txtMissed.Text = totalMissedCards.ToString();
            txtCorrect.Text = totalCorrectCards.ToString();
        }

        /// <summary>
        /// Sorts cards by their view dates. A missed card is one with LastViewed and NextView on
        /// the same date, which is what a failing grade in PromoteCardSpaced writes. A card failed
        /// on an earlier day meets both the missed test and the review test, so it adds to both
        /// counts.
        /// </summary>
        private void UpdateCountsSpaced()
        {
            DateTime today = DateTime.Now.Date;

            int newCount = cards.Where(card => (!card.LastViewed.HasValue && !card.NextView.HasValue)).Count();
            int missedCount = cards.Where(card => ((card.LastViewed.HasValue) && (card.NextView.HasValue) && (card.LastViewed.Value.Date == card.NextView.Value.Date))).Count();
            int reviewCount = cards.Where(card => ((card.LastViewed.HasValue) && (card.LastViewed.Value.Date < today)
                                                    && (card.NextView.HasValue) && (card.NextView.Value.Date <= today))).Count();
            int correctCount = cards.Where(card => ((card.LastViewed.HasValue) && (card.LastViewed.Value.Date <= today)
                                                    && (card.NextView.HasValue) && (card.NextView.Value.Date > today))).Count();

            txtNew.Text = newCount.ToString();
            txtMissed.Text = missedCount.ToString();
            txtReview.Text = reviewCount.ToString();
            txtCorrect.Text = correctCount.ToString();

            // Review-missed mode can be turned on only while at least one missed card exists.
            ReviewMissedCheckBox.IsEnabled = (missedCount > 0);
        }

        /// <summary>
        /// Always builds the list unshuffled. Only btnShuffle_Click asks for a shuffle.
        /// </summary>
        private void ResetCollections()
        {
            if (Settings.Instance.PlayMode)
            {
                CreateCollectionMixed(false);
            }
            else
            {
                CreateCollectionSpaced(false);
            }
        }

        /// <summary>
        /// Builds the list from the combo box text. "All" gives new, then missed, then correct
        /// cards; any other text keeps just its own group. Shuffling mixes cards within a group and
        /// never across groups.
        /// </summary>
        void CreateCollectionMixed(bool shuffle)
        {
            int index;
            cardIndexList = new List<int>();

            // The cast expects every combo entry to be a ComboBoxItem whose content is one of
            // these labels.
            string selection = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();

            if (selection == "All" || selection == "New")
            {
                IEnumerable<Card> newCards = cards.Where(card => (card.Status == "new"));
                int[] newIndices = new int[newCards.Count()];
                index = 0;

                foreach (Card card in newCards)
                {
                    newIndices[index++] = cards.IndexOf(card);
                }

                if (shuffle)
                    newIndices = ShuffleValues(newIndices);

                cardIndexList.AddRange(newIndices);
            }

            if (selection == "All" || selection == "Missed")
            {
                IEnumerable<Card> missedCards = cards.Where(card => (card.Status == "missed"));
                int[] missedIndices = new int[missedCards.Count()];
                index = 0;

                foreach (Card card in missedCards)
                {
                    missedIndices[index++] = cards.IndexOf(card);
                }

                if (shuffle)
                    missedIndices = ShuffleValues(missedIndices);

                cardIndexList.AddRange(missedIndices);
            }

            if (selection == "All" || selection == "Correct")
            {
                IEnumerable<Card> correctCards = cards.Where(card => (card.Status == "correct"));
                int[] correctIndices = new int[correctCards.Count()];
                index = 0;

                foreach (Card card in correctCards)
                {
                    correctIndices[index++] = cards.IndexOf(card);
                }

                if (shuffle)
                    correctIndices = ShuffleValues(correctIndices);

                cardIndexList.AddRange(correctIndices);
            }
        }

        /// <summary>
        /// Keeps only cards whose last and next view fall on the same date, the same test
        /// UpdateCountsSpaced uses for missed cards.
        /// </summary>
        void CreateMissedOnlyCollectionSpaced(bool shuffle)
        {
            cardIndexList = new List<int>();

            IEnumerable<Card> searchResults = cards.Where(card => ((card.LastViewed.HasValue) && (card.NextView.HasValue)
                                                    && (card.LastViewed.Value.Date == card.NextView.Value.Date)));

            int[] indices = new int[searchResults.Count()];

            int i = 0;

            foreach (Card card in searchResults)
            {
                indices[i++] = cards.IndexOf(card);
            }

            if (shuffle)
                indices = ShuffleValues(indices);

            cardIndexList.AddRange(indices);
        }

        /// <summary>
        /// In review-missed mode, tries the missed-only list first. If that list is empty, it
        /// unchecks the box and falls through to the full list. The full list is new cards, then
        /// missed cards, then due cards.
        /// </summary>
        void CreateCollectionSpaced(bool shuffle)
        {
            if (IsReviewMissedChecked)
            {
                CreateMissedOnlyCollectionSpaced(shuffle);

                if (cardIndexList.Count > 0)
                    return;

                ReviewMissedCheckBox.IsChecked = false;
            }

            cardIndexList = new List<int>();

            int index = 0;
            int[] newIndices;

            IEnumerable<Card> newCards = cards.Where(card => (!card.LastViewed.HasValue && !card.NextView.HasValue));
            newIndices = new int[newCards.Count()];

            foreach (Card card in newCards)
            {
                newIndices[index++] = cards.IndexOf(card);
            }

            if (shuffle)
                newIndices = ShuffleValues(newIndices);

            cardIndexList.AddRange(newIndices);

            // The date is read once, so every test in this rebuild compares against the same day
            // even across midnight.
            DateTime today = DateTime.Now.Date;
            index = 0;

            IEnumerable<Card> missedCards  = cards.Where(card => ((card.LastViewed.HasValue) && (card.NextView.HasValue)
                                                    && (card.LastViewed.Value.Date == card.NextView.Value.Date)));
            int[] missedIndices  = new int[missedCards.Count()];

            foreach (Card card in missedCards )
            {
                missedIndices[index++] = cards.IndexOf(card);
            }

            if (shuffle)
                missedIndices = ShuffleValues(missedIndices);

            cardIndexList.AddRange(missedIndices);

            index = 0;

            // A failed card from an earlier day is left to the missed query above, so each index
            // appears once in cardIndexList.
            IEnumerable<Card> dueCards = cards.Where(card => ((card.LastViewed.HasValue) && (card.LastViewed.Value.Date < today)
                                                    && (card.NextView.HasValue) && (card.NextView.Value.Date <= today)
                                                    && (card.LastViewed.Value.Date != card.NextView.Value.Date)));
            int[] dueIndices = new int[dueCards.Count()];

            foreach (Card card in dueCards)
            {
                dueIndices[index++] = cards.IndexOf(card);
            }

            // Due cards are shuffled even when shuffle is false, so their order changes on every
            // rebuild.
            cardIndexList.AddRange(ShuffleValues(dueIndices));
        }

        /// <summary>
        /// curCard is not adjusted here, so the next card slides into position curCard. That is why
        /// the Good and Excellent handlers then call SetCard(curCard).
        /// </summary>
        void RemoveIndex(int i)
        {
            cardIndexList.RemoveAt(i);
        }

        /// <summary>
        /// Rebuilds the list with shuffled groups for the current mode and starts again from the
        /// first position.
        /// </summary>
        private void btnShuffle_Click(object sender, RoutedEventArgs e)
        {

            if (Settings.Instance.PlayMode)
                CreateCollectionMixed(true);
            else
                CreateCollectionSpaced(true);

            SetCard(0);
        }

        /// <summary>
        /// Shuffles the array in place with 2×len random swaps and returns the same array. A swap
        /// can pick the same slot twice and do nothing. With len 3 there are 6 swaps. An empty
        /// array makes no swaps.
        /// </summary>
        int[] ShuffleValues(int[] arr)
        {
            // A new Random is made on each call, with no seed given.
            Random r = new Random();

            int len = arr.Count();

            for (int i = 0; i < len * 2; ++i)
            {
                int first = r.Next(0, len);
                int second = r.Next(0, len);
                int firstValue = arr[first];
                arr[first] = arr[second];
                arr[second] = firstValue;
            }
            return arr;
        }

        /// <summary>
        /// Every card starts on its first side, whichever face the Backs-first box makes that.
        /// </summary>
        void SetCard(int index)
        {
            isFirstSideVisible = true;

            // An empty list shows a placeholder text block and sets curCard to -1, which disables
            // the navigation and grade handlers.
            if (cardIndexList.Count == 0)
            {
                TxtCardIndex.Text = "0";
                TxtCardCount.Text = "0";
                txtFrontBack.Text = "Front";
                txtCardStatus.Text = "";
                curCard = -1;

                TextBlock emptyText = new TextBlock();
                emptyText.Text = "Empty card set";
                emptyText.HorizontalAlignment = HorizontalAlignment.Center;
                emptyText.VerticalAlignment = VerticalAlignment.Center;
                emptyText.FontSize = 24;
                CardFaceCanvasContainer.Content = emptyText;
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                return;
            }

            // Indexes out of range wrap, so Prev from the first card shows the last, and Next from
            // the last card shows the first. Any negative index goes to the last card and any
            // index past the end goes to the first.
            if (index < 0)
                index = cardIndexList.Count - 1;

            if (index >= cardIndexList.Count)
                index = 0;

            curCard = index;

            ShowCardFace();

            TxtCardIndex.Text = (curCard + 1).ToString();
            TxtCardCount.Text = cardIndexList.Count.ToString();

            if (Settings.Instance.PlayMode)
            {
                // Only "missed" is capitalised for display. The other statuses appear as they are
                // stored.
                string status = cards[cardIndexList[curCard]].Status;

                if (status == "missed")
                    status = "Missed";

                txtCardStatus.Text = status;
            }
            else
            {
                txtCardStatus.Text = cards[cardIndexList[curCard]].SpacedStatus;
            }

            // Restarting the running timer gives the new card a full delay, and the progress bar
            // starts again from zero.
            if (cardTimer != null)
            {
                cardTimer.Stop();
                cardTimer.Start();
                ProgressBarClock.Value = 0;
            }
        }

        /// <summary>
        /// IsFrontShown combines the visible side with the Backs-first setting. The face canvas is
        /// fetched from the card each time it is shown.
        /// </summary>
        void ShowCardFace()
        {
            if (IsFrontShown)
            {
                SetCardFaceCanvas(cards[cardIndexList[curCard]].FrontFace.GetCanvas());
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                txtFrontBack.Text = "Front";
            }
            else
            {
                SetCardFaceCanvas(cards[cardIndexList[curCard]].BackFace.GetCanvas());
                CardFaceContainer.Background = Settings.Instance.CardBackBackground;
                txtFrontBack.Text = "Back";
            }
        }

        /// <summary>
        /// Only direct children of the canvas are checked. Each RichTextBox among them is made
        /// read-only so card text cannot be edited during play.
        /// </summary>
        void SetCardFaceCanvas(Canvas canvas)
        {
            CardFaceCanvasContainer.Content = canvas;

            foreach (UIElement child in canvas.Children)
            {
                RichTextBox richText = child as RichTextBox;

                if (richText != null)
                    richText.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Reacts to any settings property, not only the delay. While playing, the stop and start
        /// also rebuild the play list and reset the progress bar.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (cardTimer != null)
            {
                StopProgressBarTimer();
                StartProgressBarTimer();
            }
        }

        /// <summary>
        /// Each card takes two ticks. The first tick flips it to its second side, and the next tick
        /// prompts or advances. With a delay of 5, a card shows 5 seconds per side.
        /// </summary>
        void cardTimer_Tick(object sender, EventArgs e)
        {
            if (curCard == -1)
                return;

            if (isFirstSideVisible)
            {
                ProgressBarClock.Value = 0;
                FlipButton_Click(null, null);
                return;
            }

            // With AutoPrompt on, both timers pause while the answer dialog is open, and
            // dlgAnswer_Closed restarts them.
            if (Settings.Instance.AutoPrompt)
            {
                Answer dlg = new Answer(Settings.Instance.PlayMode);
                dlg.Closed += new EventHandler(dlgAnswer_Closed);
                dlg.Show();

                ProgressBarClock.Value = 0;
                cardTimer.Stop();
                clockTimer.Stop();
                return;
            }

            // Reaching the last position ends auto-play and returns to the first card.
            if (curCard >= cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard + 1);
            }
        }

        /// <summary>
        /// The timers restart before the grade is applied, so the handlers see cardTimer as
        /// non-null and treat the last card as the end of playback. Codes -1 and 0 grade
        /// right/wrong mode, and 1 to 4 grade spaced mode. Any other code grades nothing.
        /// </summary>
        void dlgAnswer_Closed(object sender, EventArgs e)
        {
            cardTimer.Start();
            clockTimer.Start();

            Answer dlg = sender as Answer;

            int answer = dlg.GetAnswer;

            switch (answer)
            {

                case -1:
                    BtnIncorrect_Click(null, null);
                    break;

                case 0:
                    BtnCorrect_Click(null, null);
                    break;

                case 1:
                    BtnFail_Click(null, null);
                    break;

                case 2:
                    BtnOK_Click(null, null);
                    break;

                case 3:
                    BtnGood_Click(null, null);
                    break;

                case 4:
                    BtnExcellent_Click(null, null);
                    break;
            }
        }

        /// <summary>
        /// Adds one step per clockTimer tick, so one second per step.
        /// </summary>
        void ProgressBarTimer_Tick(object sender, EventArgs e)
        {
            ProgressBarClock.Value = ProgressBarClock.Value + 1;
        }



        /// <summary>
        /// Starts only the first half of the flip. StoryboardFlipToMiddle_Completed swaps the face
        /// at the midpoint.
        /// </summary>
        private void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (curCard == -1) return;

            StoryboardFlipToMiddle.Begin();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (curCard == -1) return;

            SetCard(curCard + 1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (curCard == -1) return;

            SetCard(curCard - 1);

        }

        /// <summary>
        /// The toggle is forced back off when there is nothing to play.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (curCard == -1 || cardIndexList.Count == 0)
            {
                btnPlay.IsChecked = false;
                return;
            }

            if (btnPlay.IsChecked == true)
            {
                StartProgressBarTimer();
            }
            else
            {
                StopProgressBarTimer();
            }
        }

        private void BtnResetToNew_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                ResetToNewMixed();
            else
                ResetToNewSpaced();
        }

        private void ResetToNewMixed()
        {
            foreach (Card c in cards)
            {
                c.Status = "new";
            }

            ResetCollections();
            UpdateCounts();
            SetCard(0);
        }
        /// <summary>
        /// Puts each card back to the state the spaced counts treat as new: both dates cleared,
        /// Iteration 1, EF 2.5 and IV 2.
        /// </summary>
        private void ResetToNewSpaced()
        {
            foreach (Card c in cards)
            {
                c.Iteration = 1;
                c.EF = 2.5;

                if (c.LastViewed != null)
                    c.LastViewed = null;

                if (c.NextView != null)
                    c.NextView = null;

                c.IV = 2;

            }

            ResetCollections();
            UpdateCounts();
            SetCard(0);
        }

        /// <summary>
        /// At the midpoint the side flag toggles and the other face is drawn. The projection is set
        /// to 180 before the second half animates back.
        /// </summary>
        private void StoryboardFlipToMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 180;
            isFirstSideVisible = !isFirstSideVisible;
            ShowCardFace();
            StoryboardFlipFromMiddle.Begin();
        }

        /// <summary>
        /// Enter moves focus out of the text box to the play button.
        /// </summary>
        private void TxtAdvanceDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnPlay.Focus();
        }

        /// <summary>
        /// Focus moves to the flip button so later key presses bubble up to PlayControl_KeyDown.
        /// </summary>
        private void cbPlaySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetCollections();
            UpdateCounts();
            SetCard(0);

            FlipButton.Focus();
        }

        /// <summary>
        /// Both rotations go back to 0 so the next flip starts from a flat card.
        /// </summary>
        private void StoryboardFlipFromMiddle_Completed(object sender, EventArgs e)
        {
            CardFaceProjection.RotationY = 0;
            PlaneProjectionBorder.RotationY = 0;
        }

        /// <summary>
        /// Right/wrong mode only. The card is marked correct; when the chosen filter excludes
        /// correct cards, the card leaves the list.
        /// </summary>
        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            cards[cardIndexList[curCard]].Status = "correct";

            string selection = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();

            if (selection == "New" || selection == "Missed")
            {
                // Remove takes out the first entry with this value. curCard steps back so the +1
                // below lands on the card that slid into its place. For example, with list [4,7,9]
                // and curCard 1, removing 7 leaves [4,9] with curCard 0, and SetCard(1) shows card
                // 9.
                cardIndexList.Remove(cardIndexList[curCard]);
                curCard--;
            }

            UpdateCounts();

            // totalNewCards has just been refreshed by UpdateCounts, so this sees the
            // count after this answer. Selecting "Missed" raises SelectionChanged, which rebuilds
            // the list and shows card 0.
            if (selection == "New" && totalNewCards == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }

                curCard = 0;

                if (cardTimer != null)
                {
                    StopProgressBarTimer();
                    btnPlay.IsChecked = false;
                }

                SetCard(0);
                return;
            }

            // When not playing, a move past the end wraps through SetCard to the first card.
            if (cardTimer != null && curCard >= cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard + 1);
            }
        }

        /// <summary>
        /// Mirrors BtnCorrect_Click but marks the card missed. It removes the card when the filter
        /// is "New" or "Correct", and it switches to the missed filter once no new cards remain.
        /// </summary>
        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            cards[cardIndexList[curCard]].Status = "missed";

            string selection = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();

            if (selection == "New" || selection == "Correct")
            {
                cardIndexList.Remove(cardIndexList[curCard]);
                curCard--;
            }

            UpdateCounts();

            if (selection == "New" && totalNewCards == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }

                curCard = 0;

                if (cardTimer != null)
                {
                    StopProgressBarTimer();
                    btnPlay.IsChecked = false;
                }

                SetCard(0);
                return;
            }

            if (cardTimer != null && curCard >= cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard + 1);
            }
        }

        /// <summary>
        /// Spaced mode only. Grade 0 schedules the card for today, and it stays in the list, so
        /// review-missed mode keeps showing it.
        /// </summary>
        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            Card c = cards[cardIndexList[curCard]];
            PromoteCardSpaced(c, 0);

            UpdateCountsSpaced();

            if (cardTimer != null && curCard >= cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard + 1);
            }
        }

        /// <summary>
        /// Grade 2 is treated like a fail in PromoteCardSpaced: the card becomes missed and stays
        /// in the list.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            Card c = cards[cardIndexList[curCard]];
            PromoteCardSpaced(c, 2);

            UpdateCountsSpaced();

            if (cardTimer != null && curCard >= cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard + 1);
            }
        }

        /// <summary>
        /// Grade 4 passes the card and removes it from the list, so SetCard(curCard) shows the card
        /// that slid into its place.
        /// </summary>
        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            Card c = cards[cardIndexList[curCard]];
            PromoteCardSpaced(c,4);
            RemoveIndex(curCard);

            // Emptying the missed-only list ends review-missed mode and returns to the full list.
            if (IsReviewMissedChecked && cardIndexList.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                ResetCollections();
                UpdateCounts();
                curCard = 0;

                if (cardTimer != null)
                {
                    StopProgressBarTimer();
                    btnPlay.IsChecked = false;
                }

                SetCard(0);
                return;
            }

            UpdateCountsSpaced();

            // This test uses > rather than >= because of the removal. For example, with Count 3
            // and curCard 2, removing the card leaves Count 2, and 2 > 1 ends playback. When not
            // playing, SetCard(2) wraps to the first card.
            if (cardTimer != null && curCard > cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard);
            }
        }

        /// <summary>
        /// Same as BtnGood_Click but with grade 5, which only changes the interval once Iteration
        /// passes 2.
        /// </summary>
        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;

            if (curCard == -1)
                return;

            Card c = cards[cardIndexList[curCard]];
            PromoteCardSpaced(c, 5);
            RemoveIndex(curCard);

            if (IsReviewMissedChecked && cardIndexList.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                ResetCollections();
                UpdateCounts();
                curCard = 0;

                if (cardTimer != null)
                {
                    StopProgressBarTimer();
                    btnPlay.IsChecked = false;
                }

                SetCard(0);
                return;
            }

            UpdateCountsSpaced();

            if (cardTimer != null && curCard > cardIndexList.Count - 1)
            {
                StopProgressBarTimer();
                btnPlay.IsChecked = false;
                SetCard(0);
            }
            else
            {
                SetCard(curCard);
            }
        }

        /// <summary>
        /// Grades 0 to 3 lower EF, reset the schedule and set both dates to today, which makes the
        /// card missed. Grades 4 and 5 update EF using grade 4, which leaves EF unchanged, then
        /// lengthen the interval and set NextView that many days ahead.
        /// </summary>
        void PromoteCardSpaced(Card card, int grade)
        {
            switch (grade)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    card.EF = CalcEF(card.EF, grade);
                    card.Iteration = 1;
                    card.IV = 1;
                    card.NextView = DateTime.Now.Date;
                    card.LastViewed = DateTime.Now.Date;
                    break;

                case 4:
                case 5:
                    card.EF = CalcEF(card.EF, 4);

                    // For Iteration 1, IV stays 1 after a fail and otherwise becomes 2. For
                    // Iteration 2, IV becomes 2 after a fail and otherwise 4. Later iterations use
                    // CalcIV. A reset card passed with Good goes 2, then 4, then 10 days at EF
                    // 2.5.
                    switch (card.Iteration)
                    {
                        case 1:
                            if (card.IV != 1)
                                card.IV = 2;
                            break;

                        case 2:
                            if (card.IV != 1)
                                card.IV = 4;
                            else
                                card.IV = 2;
                            break;

                        default:
                            card.IV = CalcIV(card.EF, grade);
                            break;
                    }

                    card.Iteration += 1;

                    card.NextView = DateTime.Now.Date.AddDays(card.IV);

                    card.LastViewed = DateTime.Now.Date;
                    break;
            }

        }

        /// <summary>
        /// Adds 0.1 − (5−g)·(0.08 + (5−g)·0.02) and never returns less than 1.3. Grade 4 adds 0,
        /// grade 2 subtracts 0.32, and grade 0 subtracts 0.8, so an EF of 2.5 becomes 1.7 after a
        /// fail.
        /// </summary>
        double CalcEF(double oldEF, int grade)
        {
            double newEF = oldEF + (0.1 - (5 - grade) * (0.08 + (5 - grade) * 0.02));
            
            if (newEF < 1.3)
            {
                return 1.30;
            }
            return newEF;
        }

        /// <summary>
        /// Multiplies grade by EF, not the previous interval, and rounds any fraction up. For
        /// example, 5 × 2.5 = 12.5 gives 13 days, and 4 × 2.5 = 10 gives 10 days.
        /// </summary>
        int CalcIV(double EF, int grade)
        {
            double ret = grade * EF;

            if (ret % 1 != 0)
            {
                return ((int)ret + 1);
            }

            return (int)ret;

        }

        bool IsReviewMissedChecked
        {
            // An unset (null) checkbox state counts as unchecked.
            get { return ReviewMissedCheckBox.IsChecked.GetValueOrDefault(); }
        }

        /// <summary>
        /// Turning review-missed mode on or off rebuilds the list and restarts from the first
        /// position.
        /// </summary>
        private void ReviewMissedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ResetCollections();
            UpdateCounts();

            SetCard(0);

            FlipButton.Focus();
        }

        /// <summary>
        /// True while the side meant to be seen first is showing. SetCard sets it back to true for
        /// each card.
        /// </summary>
        bool firstSideVisible = false;

        bool frontsFirst
        {
            // True when "Backs first" is unchecked.
            get { return !BacksFirstCheckBox.IsChecked.GetValueOrDefault(); }
        }

        bool isFirstSideVisible
        {
            get
            {
                return firstSideVisible;
            }
            set
            {
                firstSideVisible = value;
            }
        }

        /// <summary>
        /// Selects the face to draw. On the first side it shows the front unless Backs first is
        /// checked; on the second side it shows the other face.
        /// </summary>
        bool IsFrontShown
        {
            get
            {
                if (isFirstSideVisible)
                    return frontsFirst;

                return !frontsFirst;
            }
        }

        /// <summary>
        /// Inverting the side flag first means IsFrontShown still names the face on screen under
        /// the new setting. The flip then toggles the flag back and animates to the new first side.
        /// With no card showing, the flip returns early, and the next SetCard resets the flag.
        /// </summary>
        private void BacksFirstCheckBox_Click(object sender, RoutedEventArgs e)
        {
            isFirstSideVisible = !isFirstSideVisible;
            FlipButton_Click(null, null);
        }

        private void GotoCardButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is attached at each opening and removed in dialog_Closed, so only one is
            // attached per showing.
            gotoDialog.Closed += new EventHandler(dialog_Closed);
            gotoDialog.Show();
        }

        /// <summary>
        /// The typed number is 1-based. Text that does not parse becomes 0, then -1, and like any
        /// number outside 1 to Count it is ignored. A cancelled dialog changes nothing.
        /// </summary>
        void dialog_Closed(object sender, EventArgs e)
        {

            int x;

            if (gotoDialog.DialogResult == true)
            {
                if (!int.TryParse(gotoDialog.CardNumber.Text, out x))
                    x = 0;

                x = x - 1;  // for zero based

                if (x >= 0 && x < cardIndexList.Count)
                    SetCard(x);
            }

            gotoDialog.Closed -= dialog_Closed;

        }
    }
}
