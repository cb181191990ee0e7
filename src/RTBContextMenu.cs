using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Context menu of a card's text box: Cut, Copy and Paste on the box's selection through the
    /// clipboard. A click outside the menu closes it.
    /// </summary>
    public class RTBContextMenu : Dialog
    {
        private RichTextBox _rtb;
        private Border _content;

        public RTBContextMenu(RichTextBox rtb)
        {
            _rtb = rtb;
        }

        protected override FrameworkElement GetContent()
        {
            if (_content == null)
            {
                StackPanel panel = new StackPanel();
                panel.Children.Add(CreateItem("Cut", Cut_Click));
                panel.Children.Add(CreateItem("Copy", Copy_Click));
                panel.Children.Add(CreateItem("Paste", Paste_Click));

                _content = new Border()
                {
                    Background = new SolidColorBrush(Colors.White),
                    BorderBrush = new SolidColorBrush(Colors.Gray),
                    BorderThickness = new Thickness(1),
                    Child = panel
                };
            }
            return _content;
        }

        protected override void OnClickOutside()
        {
            Close();
        }

        private static Button CreateItem(string text, RoutedEventHandler click)
        {
            Button item = new Button()
            {
                Content = text,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(8, 2, 8, 2)
            };
            item.Click += click;
            return item;
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_rtb.Selection.Text);
            _rtb.Selection.Text = string.Empty;
            CloseAndFocus();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(_rtb.Selection.Text);
            CloseAndFocus();
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            // The pasted text replaces the selection, or goes in at the caret when nothing is
            // selected.
            _rtb.Selection.Text = Clipboard.GetText();
            CloseAndFocus();
        }

        private void CloseAndFocus()
        {
            Close();
            _rtb.Focus();
        }
    }
}
