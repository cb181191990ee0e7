using System.Windows;
using System.Windows.Controls;

namespace USHistoryFlashcards
{
    public partial class Answer : ChildWindow
    {
        // -2 is no answer: closing the window without choosing matches none of the codes.
        private int answer = -2;

        /// <summary>
        /// Asks for the answer to the card shown: Incorrect or Correct in right/wrong mode
        /// (playMode true), Fail, OK, Good or Excellent in spaced mode.
        /// </summary>
        public Answer(bool playMode)
        {
            InitializeComponent();

            spNormalButtons.Visibility = playMode ? Visibility.Visible : Visibility.Collapsed;
            spSpacedButtons.Visibility = playMode ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The chosen answer: -1 Incorrect, 0 Correct, 1 Fail, 2 OK, 3 Good, 4 Excellent.
        /// </summary>
        public int GetAnswer
        {
            get { return answer; }
        }

        private void Choose(int code)
        {
            answer = code;
            DialogResult = true;
        }

        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            Choose(-1);
        }

        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            Choose(0);
        }

        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            Choose(1);
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Choose(2);
        }

        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            Choose(3);
        }

        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            Choose(4);
        }
    }
}
