using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
    public class CardFace : INotifyPropertyChanged, ISerialization
    {
        #region Variables
        private XElement element;
        private ImageSource thumbnail;
        private bool isDirty;
        private Canvas canvas;
        private bool isFront;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Face of the given card element, front or back
        /// </summary>
        public CardFace(XElement cardElement, bool isFront)
        {
            element = cardElement;
            IsFront = isFront;
        }
        #region Public Properties
        /// <summary>
        /// Face name
        /// </summary>
        public string Name
        {
            get
            {
                // The name comes from the app resources and depends only on IsFront.
                return IsFront ? Helper.appResources.CardFaceFront : Helper.appResources.CardFaceBack;
            }
        }
        /// <summary>
        /// Check if card is front or back face
        /// </summary>
        public bool IsFront
        {
            get
            {
                return isFront;
            }
            private set
            {
                isFront = value;
            }
        }
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            set
            {

                // Setting IsDirty raises no change notification, unlike Thumbnail.
                if (isDirty != value)
                {
                    isDirty = value;
                }
            }
        }
        public ImageSource Thumbnail
        {
            get
            {
                return thumbnail;
            }
            set
            {
                // Only a different image raises PropertyChanged("Thumbnail"), so assigning the
                // same one is silent.
                if (thumbnail != value)
                {
                    thumbnail = value;
                    NotifyPropertyChanged("Thumbnail");
                }
            }
        }
        /// <summary>
        /// Cached canvas for the side
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                // The canvas is built from the stored element on first access and reused
                // afterwards, so later changes to the element are not reflected until a new
                // CardFace is made.
                if (canvas == null)
                {
                    canvas = GetCanvas();
                    // Text boxes loaded from the library get the Cut/Copy/Paste menu, as a new
                    // one does.
                    foreach (UIElement child in canvas.Children)
                    {
                        if (child is RichTextBox)
                            new RTBController(child as RichTextBox);
                    }
                }
                return canvas;
            }
        }
        #endregion
        /// <summary>
        /// Returns rendered Canvas
        /// </summary>
        /// <remarks>
        /// Used to display card face
        /// </remarks>
        public Canvas GetCanvas()
        {
            // Reads fresh from storage on every call, unlike the cached Canvas property.
            return Storage.LoadCardFace(element, IsFront);
        }
        /// <summary>
        /// Returns canvas text in one long list
        /// </summary>
        /// <remarks>
        /// Used for searching flashcard text.
        /// </remarks>
        public List<string> GetCanvasText()
        {
            return Storage.GetCardFaceText(element, IsFront);
        }
        public void Save()
        {
            // Nothing is written unless IsDirty was set; it is not cleared here, so repeated calls
            // keep saving.
            if (IsDirty)
            {
                // Saves the cached field rather than the Canvas property, so a face whose Canvas
                // was never read passes null.
                Storage.SaveCardFace(element, canvas, IsFront);
            }
        }
        #region "Events"
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
