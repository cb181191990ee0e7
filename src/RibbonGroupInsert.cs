/*
 * Drives the Insert ribbon group. The text box, image and media buttons pass their requests to the
 * main content, and the symbol button toggles a popup list of symbols. The image and media buttons
 * each show a two-item menu just below the button and map the chosen index to a file or URL
 * insertion. OnSelectedElementChanged keeps the shared insert-symbol command aimed at the selected
 * element and shows the symbol button only for rich text boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class RibbonGroupInsert : UserControl
    {
        /// <summary>
        /// Created once per control and kept for its lifetime, so the symbol list and the toggle
        /// binding always refer to the same popup.
        /// </summary>
        Popup symbolsPopup;

        public RibbonGroupInsert()
        {
            InitializeComponent();

            // The symbols list inserts through the same command whose target element is updated
            // on every selection change.
            symbolsPopup = new Popup();
            // The command is read from the resources after InitializeComponent, because resources
            // declared in markup exist only once that call has run.
            symbolsPopup.Child = new SymbolsControl() { Command = Resources[h.av.ari(4768)] as InsertSymbolCommand };

            // The symbol button opens and closes the popup; closing the popup (its close button, or
            // selecting something other than a text box) releases the button.
            BtnInsertSymbol.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = symbolsPopup, Mode = BindingMode.TwoWay });
        }

        public void OnSelectedElementChanged(FrameworkElement element)
        {
            // Update the command's target element regardless
            (Resources[h.av.ari(4768)] as InsertSymbolCommand).Element = element;
            RichTextBox richText = element as RichTextBox;
            if (richText != null)
            {
                BtnInsertSymbol.Visibility = Visibility.Visible;
            }
            else
            {
                BtnInsertSymbol.Visibility = Visibility.Collapsed;
                // Hiding the button alone would leave the popup open over a non-text element, so
                // it is closed too, which also unchecks the button through the two-way binding.
                symbolsPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// A text box needs no further choice, so the click goes straight to the main content.
        /// </summary>
        private void BtnInsertTextBox_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.OnInsertTextBox();
        }

        private void BtnInsertImage_Click(object sender, RoutedEventArgs e)
        {
            BtnInsertImageClick();
        }

        private void BtnInsertMedia_Click(object sender, RoutedEventArgs e)
        {
            BtnInsertMediaClick();
        }

        private void BtnInsertSymbol_Click(object sender, RoutedEventArgs e)
        {
            OnInsertSymbol();
        }

        private void BtnInsertImageClick()
        {
            Menu menu = new Menu();
            menu.ItemsSource = new string[]
                {
                    h.av.ari(4810),
                    h.av.ari(4860) };
            // This is the button's top-left corner in main-content coordinates. Adding
            // ActualHeight places the menu just under the button: a button at (40, 10) that is 30
            // high opens the menu at (40, 40).
            Point p = BtnInsertImage
                .TransformToVisual(App.Instance.MainContent)
                .Transform(new Point(0, 0));
            menu.Closed += delegate(object s, EventArgs args)
                {
                    var me = s as Menu;
                    // A null SelectedIndex becomes -1 and matches no case, so nothing is inserted.
                    switch (me.SelectedIndex ?? -1)
                    {
                        case 0:
                            App.Instance.MainContent.OnInsertImageFromFile();
                            break;
                        case 1:
                            App.Instance.MainContent.OnInsertImageFromUrl();
                            break;
                    }
                };
            menu.Show(new Point(p.X, p.Y + BtnInsertImage.ActualHeight));
        }

        /// <summary>
        /// Follows the same pattern as the image menu, with its own two items, and is anchored
        /// under the media button.
        /// </summary>
        private void BtnInsertMediaClick()
        {
            Menu menu = new Menu();
            menu.ItemsSource = new string[]
                {
                    h.av.ari(4898),
                    h.av.ari(4948) };
            Point p = BtnInsertMedia
                .TransformToVisual(App.Instance.MainContent)
                .Transform(new Point(0, 0));
            menu.Closed += delegate(object s, EventArgs args)
            {
                var me = s as Menu;
                switch (me.SelectedIndex ?? -1)
                {
                    case 0:
                        App.Instance.MainContent.OnInsertMediaFromFile();
                        break;
                    case 1:
                        App.Instance.MainContent.OnInsertMediaFromUrl();
                        break;
                }
            };
            menu.Show(new Point(p.X, p.Y + BtnInsertMedia.ActualHeight));
        }

        /// <summary>
        /// Only positions the popup; opening it is left to the button's checked state through the
        /// binding. The offsets are the designer's top-left in main-content coordinates plus 80 on
        /// each axis, so a designer at (200, 120) puts the popup at (280, 200).
        /// </summary>
        public void OnInsertSymbol()
        {
            UIElement designer = App.Instance.MainContent.CardFaceDesigner;
            Point p = designer
                .TransformToVisual(App.Instance.MainContent)
                .Transform(new Point(0, 0));
            p.X += 80;
            p.Y += 80;
            symbolsPopup.HorizontalOffset = p.X;
            symbolsPopup.VerticalOffset = p.Y;
        }
    }
}
