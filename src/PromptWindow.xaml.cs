/*
 * Child dialog that shows an optional question and captures typed text. OK or Cancel sets
 * DialogResult, which closes it; Answer is copied on every close, so callers should check
 * DialogResult first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class PromptWindow : ChildWindow
    {
        public string Answer { get; private set; }
        public string Question { get; set; }

        public PromptWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        
        protected override void OnClosed(EventArgs e)
        {
            this.Answer = TxtBox.Text;

            base.OnClosed(e);
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or blank Question leaves the XAML caption as it is.
            if (string.IsNullOrWhiteSpace(Question) == false)
            {
                TxtBlockCaption.Text = Question;
            }
        }
    }
}
