using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace USHistoryFlashcards
{
    /// <summary>
    /// A card kept in XML storage: its front and back faces, and its study state, held as
    /// attributes of its Card element.
    /// </summary>
    public class Card : EditingBase, ISerialization
    {
        #region State

        private const string STATUS_NAME = "status";
        private const string LASTVIEWED_NAME = "lastViewed";
        private const string NEXTVIEW_NAME = "nextView";
        private const string EF_NAME = "ef";
        private const string IV_NAME = "iv";
        private const string ITERATION_NAME = "iteration";

        #endregion //State

        #region Constructors

        public Card(XElement cardElement, CardSet cardSet)
            : base(cardElement)
        {
            CardSet = cardSet;
            FrontFace = new CardFace(cardElement, true);
            BackFace = new CardFace(cardElement, false);

            PropertyChanged += OnStatePropertyChanged;
        }

        #endregion //Constructors

        #region Private Methods

        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                if (IsDirty)
                {
                    // The check keeps the card in the modified list at most once.
                    if (!ModifiedItemsContainer.Items.Contains(this))
                        ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                        ModifiedItemsContainer.Items.Remove(this);
                }
            }
        }

        /// <summary>
        /// Writes a state attribute (a null value removes it), marks the card dirty and raises the
        /// property.
        /// </summary>
        private void SetState(string attributeName, object value, string propertyName)
        {
            StorageElement.SetAttributeValue(attributeName, value);
            IsDirty = true;
            NotifyPropertyChanged(propertyName);
        }

        #endregion //Private Methods

        #region Public Properties

        /// <summary>
        /// The card set holding this card.
        /// </summary>
        public CardSet CardSet { get; set; }

        public CardFace FrontFace { get; private set; }

        public CardFace BackFace { get; private set; }

        /// <summary>
        /// Right/wrong status: "new" while nothing is stored, then "correct" or "missed".
        /// </summary>
        public string Status
        {
            get
            {
                XAttribute attribute = StorageElement.Attribute(STATUS_NAME);
                return attribute == null ? "new" : attribute.Value;
            }
            set
            {
                if (Status != value)
                {
                    SetState(STATUS_NAME, value, "Status");
                }
            }
        }

        /// <summary>
        /// Day the card was last graded in spaced play; null (no attribute) when never.
        /// </summary>
        public DateTime? LastViewed
        {
            get { return (DateTime?)StorageElement.Attribute(LASTVIEWED_NAME); }
            set
            {
                if (LastViewed != value)
                {
                    SetState(LASTVIEWED_NAME, value, "LastViewed");
                }
            }
        }

        /// <summary>
        /// Day the card is due again in spaced play; null (no attribute) when not scheduled.
        /// </summary>
        public DateTime? NextView
        {
            get { return (DateTime?)StorageElement.Attribute(NEXTVIEW_NAME); }
            set
            {
                if (NextView != value)
                {
                    SetState(NEXTVIEW_NAME, value, "NextView");
                }
            }
        }

        /// <summary>
        /// Ease factor; 2.5 when absent.
        /// </summary>
        public double EF
        {
            get { return (double?)StorageElement.Attribute(EF_NAME) ?? 2.5; }
            set
            {
                if (EF != value)
                {
                    SetState(EF_NAME, value, "EF");
                }
            }
        }

        /// <summary>
        /// Interval in days; 2 when absent.
        /// </summary>
        public int IV
        {
            get { return (int?)StorageElement.Attribute(IV_NAME) ?? 2; }
            set
            {
                if (IV != value)
                {
                    SetState(IV_NAME, value, "IV");
                }
            }
        }

        /// <summary>
        /// Number of the next spaced pass; 1 when absent.
        /// </summary>
        public int Iteration
        {
            get { return (int?)StorageElement.Attribute(ITERATION_NAME) ?? 1; }
            set
            {
                if (Iteration != value)
                {
                    SetState(ITERATION_NAME, value, "Iteration");
                }
            }
        }

        /// <summary>
        /// Spaced status from the dates, in the categories PlayControl counts: New (no dates),
        /// Missed (both dates on one day), Review (seen before today and due) and Correct (due
        /// after today).
        /// </summary>
        public string SpacedStatus
        {
            get
            {
                DateTime today = DateTime.Now.Date;
                DateTime? lastViewed = LastViewed;
                DateTime? nextView = NextView;

                if (!lastViewed.HasValue && !nextView.HasValue)
                    return "New";

                if (lastViewed.HasValue && nextView.HasValue)
                {
                    if (lastViewed.Value.Date == nextView.Value.Date)
                        return "Missed";

                    if (lastViewed.Value.Date < today && nextView.Value.Date <= today)
                        return "Review";

                    if (lastViewed.Value.Date <= today && nextView.Value.Date > today)
                        return "Correct";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Position of this card in its card set.
        /// </summary>
        public int Index
        {
            get { return CardSet.Cards.IndexOf(this); }
        }

        #endregion //Public Properties

        #region Public Methods

        /// <summary>
        /// Lets views bound to Index read it again.
        /// </summary>
        public void UpdateIndex()
        {
            NotifyPropertyChanged("Index");
        }

        /// <summary>
        /// Detaches the card's element from its set; the card keeps it, so SetStorageParent can
        /// put it back under a set.
        /// </summary>
        public void Remove()
        {
            StorageElement.Remove();
            IsDirty = true;
        }

        /// <summary>
        /// Puts the card's element under the Cards element of a set (created when missing), at
        /// the given position, or last when addToBottom is set or the position is past the end.
        /// </summary>
        public void SetStorageParent(XElement setElement, int index, bool addToBottom)
        {
            if (StorageElement.Parent != null)
            {
                StorageElement.Remove();
            }

            XElement cardsElement = setElement.Element("Cards");
            if (cardsElement == null)
            {
                cardsElement = new XElement("Cards");
                setElement.Add(cardsElement);
            }

            List<XElement> cardElements = cardsElement.Elements("Card").ToList();
            if (addToBottom || index >= cardElements.Count)
            {
                cardsElement.Add(StorageElement);
            }
            else
            {
                cardElements[index].AddBeforeSelf(StorageElement);
            }
        }

        /// <summary>
        /// Saves both faces; the state attributes are written as they change.
        /// </summary>
        public void Save()
        {
            FrontFace.Save();
            BackFace.Save();
        }

        #endregion //Public Methods
    }
}
