/*
 * Hosts the card editor: a storage browser picks a card set, a thumbnail list shows its cards, and
 * a front and a back face designer edit the selected card. The constructor wires the browser,
 * designer and drag-and-drop events to handlers in the other partial files, and defers the library
 * load to Loaded.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.DragDrop;

namespace USHistoryFlashcards
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Index of the last selected thumbnail; UpdateCardSelection uses it to pick a replacement
        /// when the selection empties, and a card set change resets it to null.
        /// </summary>
        int? selectedCardIndex;

        /// <summary>
        /// Face designer that the font, color and insert commands act on; null until a face is
        /// chosen.
        /// </summary>
        CardFaceDesigner selectedDesigner = null;
        CardSet loadedCardSet;

        double? storageListColumnWidthRestore;
        /// <summary>
        /// True only while UpdateSelectedCardSet swaps the list's items source, so
        /// UpdateCardSelection shows the placeholder instead of re-selecting a card.
        /// </summary>
        bool spaceCardCollectionChangedLockout = false;

        RichTextBox selectedRichTextBox;
        /// <summary>
        /// Non-null exactly while a play session is on screen, which is what IsPlaying reports.
        /// </summary>
        PlayControl playControl;

        List<SolidColorBrush> colorMap;

        /// <summary>
        /// Copy of loadedCardSet.Cards bound to the thumbnail list; its CollectionChanged handler
        /// writes list edits back into the set.
        /// </summary>
        ObservableCollection<Card> observableCardSet = null;

        LicenseCode licenseCode;

        PlayMode playMode;

        public MainContent()
        {
            InitializeComponent();

            StorageBrowser.SelectedCardSetChanged += SelectedCardSetChanged;
            DesignerFront.SelectedElementChanged += DesignerFront_SelectedElementChanged;
            DesignerBack.SelectedElementChanged += DesignerBack_SelectedElementChanged;
            DesignerFront.ThumbnailChanged += UpdateFrontThumbnail;
            DesignerBack.ThumbnailChanged += UpdateBackThumbnail;

            // Dragging a thumbnail reorders the loaded set.
            RadDragAndDropManager.AddDragQueryHandler(ThumbnailList.ListBoxCardThumbnails, OnDragQuery);
            RadDragAndDropManager.AddDragInfoHandler(ThumbnailList.ListBoxCardThumbnails, OnDragInfo);
            RadDragAndDropManager.AddDropQueryHandler(ThumbnailList.ListBoxCardThumbnails, OnDropQuery);
            RadDragAndDropManager.AddDropInfoHandler(ThumbnailList.ListBoxCardThumbnails, OnDropInfo);

            // The library is loaded once the page is the root visual, so the windows the load may
            // open (trial limit, linked images check) have a page to show over.
            Loaded += MainContent_Loaded;
        }

        void MainContent_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded comes again whenever the control re-enters the tree; the library loads once.
            Loaded -= MainContent_Loaded;
            StorageBrowser.Load();
            LinkedImagesCheck.Check();
        }

        public CardFaceDesigner CardFaceDesigner
        {
            get { return selectedDesigner; }
        }

        public bool IsPlaying
        {
            get { return playControl != null; }
        }

        public enum PlayMode
        {
            Single,
            Selected,
            All
        }

        public enum DropPosition
        {
            After,
            Before,
            Inside
        }

        /// <summary>
        /// Drag payload: the dragged item, plus the before or after position that OnDropQuery
        /// measures.
        /// </summary>
        public class DragDropOperation
        {
            public DropPosition DropPosition
            {
                get;
                set;
            }

            public object Payload
            {
                get;
                set;
            }
        }
    }
}
