/*
 * A user control that lives as the child of a Popup. It loads its view, runs Command with the list
 * box's selected item when the list is clicked, closes the popup from a button, and lets the user
 * drag the popup around. Dragging is driven by _dragStart: button down sets it, each mouse move
 * shifts the popup and updates it, and button up clears it.
 */
namespace USHistoryFlashcards
{
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

    public class SymbolsControl : UserControl
    {
        internal ListBox ListBox;

        /// <summary>
        /// Makes repeated calls to InitializeComponent load the view only once.
        /// </summary>
        bool _contentLoaded;

        public SymbolsControl()
        {
            InitializeComponent();

            // The view has no code-behind, so its handlers are attached here.
            ListBox.MouseLeftButtonUp += new MouseButtonEventHandler(ListBox_MouseLeftButtonUp);
            (FindName("BtnClose") as Button).Click += new RoutedEventHandler(BtnClose_Click);
        }

[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/USHistoryFlashcards;component/Intro.xaml", System.UriKind.Relative));
            this.ListBox = ((System.Windows.Controls.ListBox)(this.FindName("ListBox")));
        }

        /// <summary>
        /// Position of the last mouse event while dragging, relative to the root; null when no drag
        /// is in progress.
        /// </summary>
        private Point? _dragStart;
        private ICommand _command;

        public ICommand Command
        {
            get { return _command; }
            set { _command = value; }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            (Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragStart != null)
            {
                // Use the absolute position, so we will be independant of the mose events being raised for two seperate transformations.
                var currentPosition = e.GetPosition(null);
                var popup = Parent as System.Windows.Controls.Primitives.Popup;
                // Adds only the movement since the last event, e.g. start (100,50) to current
                // (110,45) moves the popup by +10 and -5.
                popup.HorizontalOffset += currentPosition.X - _dragStart.Value.X;
                popup.VerticalOffset += currentPosition.Y - _dragStart.Value.Y;
                // Becomes the new reference point, so the next move adds only its own change.
                _dragStart = currentPosition;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Use the absolute position, so we will be independant of the mouse events being raised for two seperate transformations.
            _dragStart = e.GetPosition(null);
            // Keeps mouse moves arriving while the pointer is outside the control during a fast
            // drag.
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _dragStart = null;
        }

        private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Clicks that leave no selected item run nothing.
            if (listBox != null && listBox.SelectedItem != null)
            {
                Command.Execute(listBox.SelectedItem);
            }
        }
    }
}
