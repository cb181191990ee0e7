/*
 * A settings dialog that fills its controls from Settings.Instance and Storage when it loads, then
 * lets the user change play mode, prompting, linked-image checking and the card gradient colors.
 * Gradient picker handlers change the shared settings brushes in place, so colors change at once.
 * OK copies the other controls into the settings and saves them, while Cancel reloads the settings
 * and drops every unsaved edit. The restore-point list drives BackupRestore operations, and their
 * Done callback refreshes either the storage browser or the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    public partial class SettingsWindow : ChildWindow
    {
        public SettingsWindow()
        {
            // The Loaded handler is subscribed before InitializeComponent, so it runs only after
            // the named controls exist.
            Loaded += LoadWindow;
            InitializeComponent();
        }

        private void LoadWindow(object sender, RoutedEventArgs e)
        {
            // The picker handlers are wired first, and then Load fills the pickers from the
            // current settings.
            FrontBkgndBrushStart.SelectedBrushChanged += BrushStart_SelectionChanged;
            FrontBkgndBrushStop.SelectedBrushChanged += BrushStop_SelectionChanged;
            BackBkgndBrushStart.SelectedBrushChanged += BackBrushStart_SelectionChanged;
            BackBkgndBrushStop.SelectedBrushChanged += BackBrushStop_SelectionChanged;

            Load();
        }

        private void Load()
        {
            // Each picker pair maps to gradient stops 0 and 1 of one card face's background.
            SetBrushes(FrontBkgndBrushStart, FrontBkgndBrushStop, Settings.Instance.CardFrontBackground);
            SetBrushes(BackBkgndBrushStart, BackBkgndBrushStop, Settings.Instance.CardBackBackground);

            RestoreUILoad();

            // A true PlayMode selects the normal option, and false selects spaced.
            if (Settings.Instance.PlayMode)
                optPlayNormal.IsChecked = true;
            else
                optPlaySpaced.IsChecked = true;

            chkPrompt.IsChecked = Settings.Instance.AutoPrompt;

            LinkedImagesUILoad();
        }

        private void LinkedImagesUILoad()
        {
            var total = Storage.LinkedImageAssets.Count;
            var loaded = Storage.LoadedLinkedImageAssets.Count;

            LinkedImagesTotal.Text = total.ToString();
            LinkedImagesLoaded.Text = loaded.ToString();

            // Load is enabled only while some assets are unloaded, and Unload only while at least
            // one is loaded. With 5 total and 5 loaded, Load is disabled and Unload is enabled.
            btnLoadLinkedImages.IsEnabled = loaded < total;
            btnUnloadLinkedImages.IsEnabled = loaded > 0;

            chkCheckLinkedImages.IsChecked = Settings.Instance.CheckLinkedImages;
        }

        private void RestoreUILoad()
        {
            // The list is cleared first so that calls after a reset or a delete do not duplicate
            // entries.
            lbPoints.Items.Clear();
            foreach (var point in Storage.GetRestorePointList())
                lbPoints.Items.Add(point);
        }

        private void BrushStart_SelectionChanged(object sender, SelectedBrushEventArgs e)
        {
            // This mutates the stop on the shared settings brush rather than a copy. It requires a
            // LinearGradientBrush with at least two stops and a SolidColorBrush selection, and
            // Cancel's Reload is what undoes it.
            var brush = Settings.Instance.CardFrontBackground as LinearGradientBrush;
            brush.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        private void BrushStop_SelectionChanged(object sender, SelectedBrushEventArgs e)
        {
            var brush = Settings.Instance.CardFrontBackground as LinearGradientBrush;
            brush.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        private void BackBrushStart_SelectionChanged(object sender, SelectedBrushEventArgs e)
        {
            var brush = Settings.Instance.CardBackBackground as LinearGradientBrush;
            brush.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        private void BackBrushStop_SelectionChanged(object sender, SelectedBrushEventArgs e)
        {
            var brush = Settings.Instance.CardBackBackground as LinearGradientBrush;
            brush.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
        }

        private void SetBrushes(BrushPickerDropDown start, BrushPickerDropDown stop, Brush background)
        {
            // This assumes the background is a LinearGradientBrush with at least two stops.
            LinearGradientBrush gradient = background as LinearGradientBrush;

            start.SelectedBrush = new SolidColorBrush(gradient.GradientStops[0].Color);
            stop.SelectedBrush = new SolidColorBrush(gradient.GradientStops[1].Color);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and .Value assumes the option buttons always hold true or
            // false.
            if (optPlayNormal.IsChecked.Value)
                Settings.Instance.PlayMode = true;
            else
                Settings.Instance.PlayMode = false;

            Settings.Instance.AutoPrompt = chkPrompt.IsChecked.Value;
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;

            // Changes persist only here, after all the control values have been copied in.
            Settings.Instance.Save();

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Reload discards the in-memory edits, including gradient colors already written by
            // the picker handlers.
            Settings.Instance.Reload();
            DialogResult = false;
        }

        private void BtnResetSettings_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Strings.SettingsResetMsg, Strings.Reset, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The reset values are shown by Load but are not saved unless OK is pressed.
                Settings.Instance.Reset();
                Load();
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (lbPoints.SelectedItem != null)
            {
                // The items are DateTime restore points that RestoreUILoad added.
                var point = (DateTime)lbPoints.SelectedItem;
                var backupRestore = new BackupRestore();

                // Only a true result subscribes Done, unloads the storage browser, shows the
                // progress window and closes settings.
                if (backupRestore.Restore(point))
                {
                    backupRestore.Done += Restore_Done;
                    App.Instance.MainContent.StorageBrowser.Unload();
                    backupRestore.Show();

                    Close();
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbPoints.SelectedItem != null)
            {
                var point = (DateTime)lbPoints.SelectedItem;
                var backupRestore = new BackupRestore();

                if (backupRestore.Delete(point))
                {
                    backupRestore.Done += Restore_Done;
                    backupRestore.Show();
                }
            }
        }

        private void Restore_Done(object sender, EventArgs e)
        {
            // A Completed result reloads the storage browser, a Deleted result refreshes the
            // restore list, and any other type is ignored.
            var args = (BackupRestoreArgs)e;

            switch(args.Type)
            {
                case BackupRestoreCallbackType.Completed:
                {
                    App.Instance.MainContent.StorageBrowser.Load();
                    break;
                }
                case BackupRestoreCallbackType.Deleted:
                {
                    RestoreUILoad();
                    break;
                }
            }
        }

        private void btnLoadLinkedImages_Click(object sender, RoutedEventArgs e)
        {
            // The settings window closes once the linked-image operation has started.
            var window = new LinkedImagesWindow();
            window.LoadLinkedImages();

            Close();
        }

        private void btnUnloadLinkedImages_Click(object sender, RoutedEventArgs e)
        {
            var window = new LinkedImagesWindow();
            window.UnloadLinkedImages();

            Close();
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes this dialog as accepted without calling Save, and the
            // format dialog then opens.
            DialogResult = true;

            var dialog = new FormatCardsDialog();
            dialog.Show();
        }
    }
}
