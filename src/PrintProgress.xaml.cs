using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Printing;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Prints the cards of card sets, one card a page with its front face above its back face,
    /// showing the progress, and closes when printing ends.
    /// </summary>
    public partial class PrintProgress : ChildWindow
    {
        List<Card> cards;
        int numCardsPrinted;
        bool hasPrintingBegun;

        public PrintProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the print dialog for the cards of the given sets. Must be called from a user
        /// initiated event, as PrintDocument.Print requires.
        /// </summary>
        public void PrintCardSets(List<CardSet> cardSets)
        {
            cards = new List<Card>();

            foreach (CardSet cardSet in cardSets)
            {
                foreach (Card card in cardSet.Cards)
                {
                    cards.Add(card);
                }
            }

            // Nothing to print: no print dialog.
            if (cards.Count == 0)
            {
                Close();
                return;
            }

            numCardsPrinted = 0;
            hasPrintingBegun = false;
            ProgressBar.Value = 0;

            PrintDocument printDocument = new PrintDocument();
            printDocument.BeginPrint += new System.EventHandler<BeginPrintEventArgs>(PrintDocument_BeginPrint);
            printDocument.PrintPage += new System.EventHandler<PrintPageEventArgs>(PrintDocument_PrintPage);
            printDocument.EndPrint += new System.EventHandler<EndPrintEventArgs>(PrintDocument_EndPrint);
            printDocument.Print("Flashcards");

            // A print dialog cancelled by the user raises neither BeginPrint nor EndPrint.
            if (!hasPrintingBegun)
            {
                Close();
            }
        }

        void PrintDocument_BeginPrint(object sender, BeginPrintEventArgs e)
        {
            hasPrintingBegun = true;
        }

        void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Card card = cards[numCardsPrinted];

            StackPanel page = new StackPanel();
            page.Children.Add(CreatePrintedFace(card, true));
            page.Children.Add(CreatePrintedFace(card, false));
            e.PageVisual = page;

            numCardsPrinted++;
            ProgressBar.Value = 100 * numCardsPrinted / cards.Count;

            e.HasMorePages = numCardsPrinted < cards.Count;
        }

        void PrintDocument_EndPrint(object sender, EndPrintEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }

            Close();
        }

        /// <summary>
        /// A fresh canvas of one face of the card, outlined so the printed card can be cut out.
        /// </summary>
        static Border CreatePrintedFace(Card card, bool isFront)
        {
            Border border = new Border();
            border.BorderBrush = new SolidColorBrush(Colors.Black);
            border.BorderThickness = new Thickness(1);
            border.Margin = new Thickness(0, 0, 0, 24);
            border.HorizontalAlignment = HorizontalAlignment.Left;
            Canvas canvas = Storage.LoadCardFace(card.StorageElement, isFront);
            border.Child = canvas;

            // Image assets read their picture on Loaded, which a page visual never raises.
            foreach (UIElement child in canvas.Children)
            {
                ImageAsset imageAsset = child as ImageAsset;
                if (imageAsset != null && imageAsset.ImageFile != null)
                {
                    imageAsset.LoadNow();
                }
            }

            return border;
        }
    }
}
