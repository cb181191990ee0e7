/*
 * A TextBox that shows a placeholder TextBlock, named PlaceholderText in its template, while it
 * has no focus and no text. OnApplyTemplate stores that TextBlock, gaining focus hides it, and
 * losing focus shows it again only when Text is null or empty. OnApplyTemplate must run before
 * either focus event, since both use the stored reference directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace USHistoryFlashcards
{
    public class InfoTextBox : TextBox
    {
        /// <summary>
        /// Found by name in OnApplyTemplate; the focus handlers change its Visibility.
        /// </summary>
        private TextBlock PlaceholderTextBlock;

        #region PlaceholderText (DependencyProperty)

        /// <summary>
        /// Defaults to String.Empty; the change callback does nothing, so showing the value is left
        /// to the template.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
      DependencyProperty.Register("PlaceholderText", typeof(string), typeof(InfoTextBox),
      new PropertyMetadata(String.Empty, new PropertyChangedCallback(OnPlaceholderTextPropertyChanged)));

        public string PlaceholderText
        {
            get { return GetValue(PlaceholderTextProperty) as string; }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        private static void OnPlaceholderTextPropertyChanged(
        DependencyObject dependencyObject,
        DependencyPropertyChangedEventArgs eventArgs)
        {
        }

        private void InfoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                PlaceholderTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                PlaceholderTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PlaceholderTextBlock = (TextBlock)GetTemplateChild("PlaceholderText");
        }

        private void UpdatePlaceholder(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                PlaceholderTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                PlaceholderTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the placeholder on every focus, even when the box is empty, so it is not shown
        /// over the caret while typing.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            PlaceholderTextBlock.Visibility = Visibility.Collapsed;
     
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Example: leaving the box with Text set to "" shows the placeholder again, while
            // leaving it with "Lincoln" keeps the placeholder collapsed.
            if (!string.IsNullOrEmpty(this.Text))
            {
                PlaceholderTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                PlaceholderTextBlock.Visibility = Visibility.Visible;
            }
        }


        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            switch (e.Key)
            {
                case Key.Enter:
                    break;
            }
        }
    }
}
