using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Index of the last selected thumbnail, kept so that after a delete the card now at that
        /// position can be selected. Null when nothing has been selected since the set was loaded.
        /// </summary>
        int? selectedCardIndex;

        CardFaceDesigner selectedDesigner = null;
        CardSet loadedCardSet;

        double? storageListColumnWidthRestore;
        /// <summary>
        /// True while the thumbnail list's source is being replaced, so selection changes in that
        /// window show the placeholder instead of picking a new card.
        /// </summary>
        bool spaceCardCollectionChangedLockout = false;

        RichTextBox selectedRichTextBox;
        PlayControl playControl;

        List<SolidColorBrush> colorMap;

        ObservableCollection<Card> observableCardSet = null;

        LicenseCode licenseCode;

        PlayMode playMode;

        public CardFaceDesigner CardFaceDesigner
        {
            get { return selectedDesigner; }
        }

        /// <summary>
        /// Playing is tracked by whether a play control exists; it is created and cleared only in
        /// StoryboardCurtainIn_Completed.
        /// </summary>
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
