using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public partial class TitleBar : UserControl
    {
        DateTime? _WindowMoveTimer = null;

        public TitleBar()
        {
            InitializeComponent();
        }

        void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        void BtnMaxRestore_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState =
                Application.Current.MainWindow.WindowState == WindowState.Maximized
                    ? WindowState.Normal
                    : WindowState.Maximized
                    ;
        }

        void BtnMinimizeApp_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Any left press on the bar counts toward a double click. Two presses within 700 ms toggle
        /// maximise and restore, and the timer is then cleared, so a third press starts a new pair;
        /// a later press restarts the timer.
        /// </summary>
        void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            if (_WindowMoveTimer == null)
            {
                _WindowMoveTimer = DateTime.Now;
            }
            else
            {
                var elapsed      = DateTime.Now - _WindowMoveTimer;
                var doubleClickT = TimeSpan.FromMilliseconds(700);

                if (elapsed != null && elapsed <= doubleClickT)
                {
                    BtnMaxRestore_Click(null, null);
                    _WindowMoveTimer = null;
                }
                else
                {
                    // A press too late for the pair is the first press of the next one.
                    _WindowMoveTimer = DateTime.Now;
                }
            }

            // DragMove is called only when running out of browser with elevated permissions;
            // otherwise the press only feeds the double-click check.
            if (!Application.Current.IsRunningOutOfBrowser || !Application.Current.HasElevatedPermissions)
            {
                return;
            }

            Application.Current.MainWindow.DragMove();
        }
    }
}
