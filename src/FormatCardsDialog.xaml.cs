using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Applies one font family and size to every text asset of the library, then saves it.
    /// </summary>
    public partial class FormatCardsDialog : ChildWindow
    {
        private List<XElement> assets;
        private int index;
        private FontFamily fontFamily;
        private double fontSize;
        private FormatCardsProgress progress;
        private DispatcherTimer timer;

        public FormatCardsDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            fontFamily = new FontFamily((string)(CBoxFonts.SelectedItem as ComboBoxItem).Tag);
            fontSize = (double)cmbFontSizes.SelectedItem;
            DialogResult = true;

            // Pending edits go into the document first. The browser is unloaded so that no card
            // keeps a face built before the change; it is loaded again once everything is saved.
            App.Instance.Save(false);
            App.Instance.MainContent.StorageBrowser.Unload();

            assets = Storage.TextAssets;
            index = 0;

            progress = new FormatCardsProgress();
            progress.Title = "Formatting cards...";
            progress.ProgressBar.Minimum = 0;
            progress.ProgressBar.Maximum = assets.Count;
            progress.ProgressBar.Value = 0;
            progress.Show();

            // One asset per tick, so the progress bar repaints between them.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (index < assets.Count)
            {
                FormatTextAsset(assets[index]);
                index++;
                progress.ProgressBar.Value = index;
            }
            else
            {
                timer.Stop();
                Storage.Save();
                progress.Close();
                App.Instance.MainContent.StorageBrowser.Load();
            }
        }

        /// <summary>
        /// Builds the asset's text box the way the designer does (stored Xaml, or older plain text
        /// without postEncoded), sets the font on every paragraph and inline, and stores it back.
        /// </summary>
        private void FormatTextAsset(XElement xElemAsset)
        {
            RichTextBox rtb = Storage.CreateTextAsset(xElemAsset) as RichTextBox;
            foreach (Block block in rtb.Blocks)
            {
                block.FontFamily = fontFamily;
                block.FontSize = fontSize;
                Paragraph paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    FormatInlines(paragraph.Inlines);
                }
            }
            Storage.SaveTextAsset(xElemAsset, rtb);
        }

        /// <summary>
        /// Runs carry their own font in the stored Xaml, so each inline is set, and the inlines
        /// of spans (bold, italic, underline) too.
        /// </summary>
        private void FormatInlines(InlineCollection inlines)
        {
            foreach (Inline inline in inlines)
            {
                inline.FontFamily = fontFamily;
                inline.FontSize = fontSize;
                Span span = inline as Span;
                if (span != null)
                {
                    FormatInlines(span.Inlines);
                }
            }
        }
    }
}
