/*
 * Runs a text search over every card in the storage browser and lists the matching card faces.
 * Search builds a Regex from the typed text and options, collects all card sets and starts a
 * BackgroundWorker. Worker_DoWork walks the cards in batches and hands each batch to the UI thread
 * through ReportProgress, then spins until Worker_ProgressChanged clears the shared CollectionDone
 * flag. The UI-thread handler runs the AddMatches chain, which reads face text, applies the regex
 * and appends hits to m_Results. Worker_RunWorkerCompleted then binds the list to the grid, or
 * clears it if the search was cancelled.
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
using System.Text.RegularExpressions;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Windows.Browser;

namespace USHistoryFlashcards
{
	public partial class CardSearchWindow : ChildWindow
	{
        /// <summary>
        /// Work specification passed to the worker and handed back with each progress report; the
        /// worker and UI threads read and write the same instance.
        /// </summary>
        private class ExecutionArgs
        {
            public Regex CardRegex
            {
                get;
                set;
            }

            public List<CardSet> CardSets
            {
                get;
                set;
            }

            /// <summary>
            /// Total card count across all sets; it becomes the progress bar maximum.
            /// </summary>
            public int NumCards
            {
                get;
                set;
            }

            /// <summary>
            /// The set the current batch came from, so the UI thread can fill group and set on each
            /// result.
            /// </summary>
            public CardSet OutputCardSet
            {
                get;
                set;
            }

            public List<Card> OutputCards
            {
                get;
                set;
            }

            /// <summary>
            /// Handshake flag: the worker sets it before each report and busy-waits until the UI
            /// handler sets it back to false.
            /// </summary>
            public bool CollectionDone
            {
                get;
                set;
            }

            /// <summary>
            /// Batch size: the number of cards collected before a progress report is sent.
            /// </summary>
            public int ReportInterval
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Matches found so far; only the UI-thread handlers add to or clear it.
        /// </summary>
        private List<SearchResult> m_Results;
        private BackgroundWorker m_Worker;

        /// <summary>
        /// Wires the worker with progress and cancellation enabled; the same worker is reused for
        /// every search.
        /// </summary>
        public CardSearchWindow()
        {
            InitializeComponent();

            m_Results = new List<SearchResult>();

            m_Worker = new BackgroundWorker();
            m_Worker.WorkerReportsProgress = true;
            m_Worker.WorkerSupportsCancellation = true;
            m_Worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            m_Worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
            m_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Opens the dialog with the given text and hides the progress and cancelled indicators; it
        /// does not start a search.
        /// </summary>
        public void Search(string pattern)
        {
            Show();
            SearchText.Text = pattern;
            SearchProgress.Visibility = Visibility.Collapsed;
            SearchCancelled.Visibility = Visibility.Collapsed;
        }

        #region Event Handling

        private void OKButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            OKClick();
        }

        /// <summary>
        /// Escape requests cancellation of any running search before closing the dialog with a
        /// false result.
        /// </summary>
        private void ChildWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                m_Worker.CancelAsync();
                DialogResult = false;
            }
        }

        private void CancelButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            m_Worker.CancelAsync();
            DialogResult = false;
        }

        /// <summary>
        /// Cancels every populating request, so rows come only from the search's own result list.
        /// </summary>
        private void Results_Populating
            (
            object sender,
            PopulatingEventArgs e
            )
        {
            e.Cancel = true;
        }

        private void SearchButton_Click(
            object sender,
            RoutedEventArgs e
            )
        {
            Search();
        }

        /// <summary>
        /// A single click selects the result in the storage browser but leaves the dialog open;
        /// OKClick also closes it.
        /// </summary>
        private void Results_RowClicked(
            object sender,
            DataGridRowClickedArgs e
            )
        {
            SearchResult result;

            result = Results.SelectedItem as SearchResult;

            if(result != null)
            {
                App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
            }
        }

        private void Results_RowDoubleClick(
            object sender,
            DataGridRowClickedArgs e
            )
        {
            OKClick();
        }

        /// <summary>
        /// Shared by the OK button, double-click and Enter in the grid: selects the chosen result
        /// if any, stops the worker and closes with a true result.
        /// </summary>
        private void OKClick()
        {
            SearchResult result;

            result = Results.SelectedItem as SearchResult;

            if(result != null)
            {
                App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
            }

            m_Worker.CancelAsync();

            DialogResult = true;
        }

        private void SearchText_KeyUp(
            object sender,
            KeyEventArgs e
            )
        {
            if(e.Key == Key.Enter)
            {
                Search();
            }
        }

        private void Results_KeyUp(
            object sender,
            KeyEventArgs e
            )
        {
            if(e.Key == Key.Enter)
            {
                OKClick();
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Starts a search; if one is already running, pressing search again only requests
        /// cancellation and returns.
        /// </summary>
        private void Search()
        {
            if(m_Worker.IsBusy)
            {
                m_Worker.CancelAsync();
                return;
            }

            // Selects the typed text so the next keystroke replaces it.
            SearchText.SelectAll();

            // Clear the results:

            m_Results.Clear();
            Results.SelectedItem = null;
            // Shows a count of 0 before the empty-text check, so an empty search still clears the
            // display.
            ResultCount.Text = m_Results.Count.ToString();

            // Build a regular expression:

            if(string.IsNullOrEmpty(SearchText.Text))
            {
                return;
            }

            Regex regex;
            string pattern = SearchText.Text;

            ExecutionArgs args;

            try
            {
                // The whole-word option wraps the user's text, which is itself treated as a
                // regular expression, so a malformed pattern throws and is reported by the catch
                // below. A match may neither follow nor precede a word character.
                if(WholeWord.IsChecked == true)
                {
                    pattern = @"(?<!\w)(?:" + pattern + @")(?!\w)";
                }
                // The pattern is first built case-insensitive and then rebuilt without options
                // when Case Sensitive is checked.
                regex = new Regex(pattern, RegexOptions.IgnoreCase);
                if(CaseSensitive.IsChecked == true)
                {
                    regex = new Regex(pattern);
                }

                // Build a work specification:

                args = new ExecutionArgs();
                args.CardRegex = regex;
                args.CardSets = new List<CardSet>();
                // NumCards is summed across every set in every group below, before the worker
                // starts.
                args.NumCards = 0;

                // Run through all the cards stored in the storage browser:

                foreach(CardGroup cardGroup in App.Instance.MainContent.StorageBrowser.CardGroups)
                {
                    foreach(CardSet cardSet in cardGroup.CardSets)
                    {
                        args.NumCards += cardSet.Cards.Count;

                        args.CardSets.Add(cardSet);
                    }
                }

                SearchProgressBar.Minimum = 0.0;
                SearchProgressBar.Maximum = args.NumCards;
                SearchProgressBar.Value = 0.0;
                SearchProgress.Visibility = Visibility.Visible;
                SearchCancelled.Visibility = Visibility.Collapsed;
                // Roughly one report per pixel of bar width: for 1000 cards on a 200-wide bar,
                // 1000 / 200 + 1 = 6 cards per batch. The +1 keeps the interval at least 1 when
                // there are fewer cards than pixels.
                args.ReportInterval = (
                    args.NumCards / (int)(SearchProgressBar.Width) + 1
                    );

                m_Worker.RunWorkerAsync(args);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread for each batch. The progress value is the running card count, not
        /// a percentage, which matches the bar maximum set to NumCards.
        /// </summary>
        private void Worker_ProgressChanged(
            object sender,
            ProgressChangedEventArgs e
            )
        {
            SearchProgressBar.Value = e.ProgressPercentage;

            ExecutionArgs executionArgs;

            executionArgs = e.UserState as ExecutionArgs;

            if(executionArgs != null)
            {
                foreach(Card card in executionArgs.OutputCards)
                {
                    // On cancellation, the rest of the batch is skipped, but CollectionDone is
                    // still cleared below so the worker is released.
                    if(m_Worker.CancellationPending)
                    {
                        break;
                    }

                    SearchResult result;
                    result = new SearchResult();
                    // The result acts as a cursor: group and set are fixed here, and AddMatches
                    // fills in card, face and text as it descends.
                    result.CardGroup = executionArgs.OutputCardSet.CardGroup;
                    result.CardSet = executionArgs.OutputCardSet;
                    AddMatches(
                        card,
                        executionArgs.CardRegex,
                        result
                        );
                }

                ResultCount.Text = m_Results.Count.ToString();
                // Releases the worker thread spinning in Worker_DoWork; without this it would wait
                // forever.
                executionArgs.CollectionDone = false;
            }
        }

        private void Worker_RunWorkerCompleted(
            object sender,
            RunWorkerCompletedEventArgs e
            )
        {
            // A cancelled search discards partial results and shows the cancelled indicator
            // instead of binding the grid.
            if(e.Cancelled == true)
            {
                SearchProgress.Visibility = Visibility.Collapsed;
                SearchCancelled.Visibility = Visibility.Visible;
                m_Results.Clear();
                ResultCount.Text = m_Results.Count.ToString();
                return;
            }

            Exception ex;
            
            // Worker_DoWork stores an exception in Result rather than throwing, so it is shown
            // here on the UI thread; any results gathered before it are still bound.
            ex = e.Result as Exception;    
            if(ex != null)
            {
                MessageBox.Show(ex.Message);
            }

            SearchProgress.Visibility = Visibility.Collapsed;
            // The same list is bound again after every search: clearing the source first makes the
            // grid read its rows anew.
            Results.ItemsSource = null;
            Results.ItemsSource = m_Results;
            ResultCount.Text = m_Results.Count.ToString();

            if(m_Results.Count > 0)
            {
                Results.SelectedItem = m_Results.First();
                // Layout is updated so the newly bound rows exist before scrolling to the first
                // one.
                Results.UpdateLayout();
                Results.ScrollIntoView(Results.SelectedItem, Results.Columns.First());
            }
        }

        /// <summary>
        /// Runs on the worker thread. It never touches controls or regex matching itself; it only
        /// batches cards and passes them to the UI thread.
        /// </summary>
        private void Worker_DoWork(
            object sender,
            DoWorkEventArgs e
            )
        {
            e.Result = null;

            try
            {
                BackgroundWorker worker;
                ExecutionArgs executionArgs;

                worker = sender as BackgroundWorker;
                executionArgs = e.Argument as ExecutionArgs;
                // Counts every card visited across all sets; it is the value sent as progress.
                int progress = 0;

                foreach(CardSet cardSet in executionArgs.CardSets)
                {
                    if(worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    executionArgs.OutputCardSet = cardSet;
                    executionArgs.OutputCards = new List<Card>();

                    foreach(Card card in cardSet.Cards)
                    {
                        if(worker.CancellationPending)
                        {
                            e.Cancel = true;
                            // Breaks only the inner loop; the set's final report below still runs,
                            // and the outer check then stops the search.
                            break;
                        }

                        progress++;

                        executionArgs.OutputCards.Add(card);

                        if(executionArgs.OutputCards.Count >= executionArgs.ReportInterval)
                        {
                            executionArgs.CollectionDone = true;
                            // The report is posted asynchronously, so the loop below blocks until
                            // the UI handler has consumed this batch.
                            worker.ReportProgress(progress, executionArgs);

                            while(executionArgs.CollectionDone == true)
                            {
                                Thread.Sleep(1);
                            }

                            // A new list is used for the next batch instead of clearing the one
                            // the UI thread just read.
                            executionArgs.OutputCards = new List<Card>();
                        }
                    }

                    // Flushes the set's remaining cards, which may be none if the set is empty or
                    // its size is an exact multiple of the interval. The next set then begins with
                    // a fresh batch.
                    executionArgs.CollectionDone = true;
                    worker.ReportProgress(progress, executionArgs);
                    while(executionArgs.CollectionDone == true)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch(Exception ex)
            {
                e.Result = ex;
                return;
            }
        }

        /// <summary>
        /// Walks every set of a group, recording the group on the shared cursor result.
        /// </summary>
        private void AddMatches
            (
            CardGroup group,
            Regex regex,
            SearchResult result
            )
        {
            result.CardGroup = group;

            foreach(CardSet cardSet in group.CardSets)
            {
                AddMatches(
                    cardSet,
                    regex,
                    result
                    );
            }
        }

        private void AddMatches(
            CardSet cardSet,
            Regex regex,
            SearchResult result
            )
        {
            result.CardSet = cardSet;

            foreach(Card card in cardSet.Cards)
            {
                AddMatches(
                    card,
                    regex,
                    result
                    );
            }
        }

        /// <summary>
        /// Scope options choose which faces are tested: Front Only, Back Only, or both.
        /// </summary>
        private void AddMatches(
            Card card,
            Regex regex,
            SearchResult result
            )
        {
            result.Card = card;

            if(ScopeFrontOnly.IsChecked == true ||
               ScopeBothSides.IsChecked == true)
            {
                AddMatches(
                    result.Card.FrontFace,
                    regex,
                    result
                    );
            }

            if(ScopeBackOnly.IsChecked == true ||
               ScopeBothSides.IsChecked == true)
            {
                AddMatches(
                    result.Card.BackFace,
                    regex,
                    result
                    );
            }
        }

        /// <summary>
        /// Adds at most one result per face, however many matches the regex finds in it.
        /// </summary>
        private void AddMatches(
            CardFace face,
            Regex regex,
            SearchResult result
            )
        {
            StringBuilder builder;

            result.CardFace = face;

            builder = new StringBuilder();

            // Pieces of canvas text are joined with no separator, so a match can run across two
            // adjacent pieces.
            foreach(string s in result.CardFace.GetCanvasText())
            {
                builder.Append(s);
            }

            result.Text = builder.ToString();

            // Faces with no text are skipped without running the regex.
            if(result.Text == "")
            {
                return;
            }

            SearchResult addMe;
            MatchCollection collection = regex.Matches(result.Text);

            if(collection.Count > 0)
            {
                // A fresh result is copied from the cursor, because the cursor object is
                // overwritten for the next face and card.
                addMe = new SearchResult();
                addMe.CardGroup = result.CardGroup;
                addMe.CardSet = result.CardSet;
                addMe.Card = result.Card;
                addMe.CardFace = result.CardFace;
                addMe.Text = result.Text;
                m_Results.Add(addMe);
            }
        }

        #endregion
    }
}
