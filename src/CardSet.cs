namespace USHistoryFlashcards {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;

    /// <summary>
    /// Represents a set of cards kept in XML storage.
    /// </summary>
    public class CardSet : EditingBase, ISerialization {
        /// <summary>
        /// Gets the card group containing this card set.
        /// </summary>
        /// <value>The card group containing this card set.</value>
        public CardGroup CardGroup { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardSet"/> class.
        /// </summary>
        public CardSet() {
            CardGroup = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CardSet"/> class kept in the given element.
        /// </summary>
        /// <param name="storageElement">The CardSet element of this card set.</param>
        /// <param name="cardGroup">The card group containing this card set.</param>
        public CardSet(XElement storageElement, CardGroup cardGroup)
            : base(storageElement) {
            CardGroup = cardGroup;
            PropertyChanged += OnPropertyChanged;
        }

        private bool loaded;
        private bool cardsLoaded = false;

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only a change to Name moves this set into or out of the modified list; other
            // property changes are ignored here.
            if (e.PropertyName == "Name") {
                if (IsDirty) {
                    // The check keeps the set in the modified list at most once.
                    if (!ModifiedItemsContainer.Items.Contains(this)) {
                        ModifiedItemsContainer.Items.Add(this);
                    }

                    CardGroup.IsDirty = true;
                } else {
                    if (ModifiedItemsContainer.Items.Contains(this)) {
                        ModifiedItemsContainer.Items.Remove(this);
                    }

                    // If the cards were never loaded there are no card flags to clear.
                    if (cards == null) return;
                    foreach (var card in cards) {
                        card.IsDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoaded {
            get {
                return loaded;
            } set {
                if (loaded != value) {
                    loaded = value;
                    NotifyPropertyChanged("IsLoaded");

                    // Unloading drops each face thumbnail; cards never read have none.
                    if (!IsLoaded && cards != null) {
                        foreach (var card in cards) {
                            card.FrontFace.Thumbnail = null;
                            card.BackFace.Thumbnail = null;
                        }
                    }

                }
            }
        }

        private ObservableCollection<Card> cards;
        private ReadOnlyObservableCollection<Card> roCards;

        /// <summary>
        /// Gets the sequence of cards in this card set.
        /// </summary>
        /// <value>The cards in this card set.</value>
        public ReadOnlyObservableCollection<Card> Cards {
            get {
                // Later reads return the same read-only wrapper, so views bound to it see every
                // add, insert and removal.
                if (!cardsLoaded) {
                    cards = new ObservableCollection<Card>();
                    roCards = new ReadOnlyObservableCollection<Card>(cards);

                    // Cards load once, on first read; until then the cards field is null, so
                    // AddCard, AddCardToCacheManually and RemoveCard need Cards to have been
                    // read first.
                    Storage.LoadCards(StorageElement, this, cards);
                    cardsLoaded = true;
                }

                return roCards;

            }
        }

        /// <summary>
        /// Removes the specified card.
        /// </summary>
        /// <param name="card">The card to remove.</param>
        public void RemoveCard(Card card) {
            // The card clears its own storage before it leaves the list.
            card.Remove();
            cards.Remove(card);
        }

        /// <summary>
        /// Deletes the underlying storage for this <see cref="CardSet"/>.
        /// </summary>
        public void OnRemove() {
            StorageElement.Remove();
            // Once the XML is gone there is nothing left to save, so the set is marked clean.
            IsDirty = false;
        }


        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save() {
            // Only the name is written here; cards live in their own child elements.
            StorageElement.SetAttributeValue("Name", this.Name);
        }

        /// <summary>
        /// Adds a new card with the default settings.
        /// </summary>
        /// <returns>The newly created card.</returns>
        public Card AddCard() {
            XElement newXeCard = new XElement("Card");
            // The element is attached to this set's Cards element (created when missing) before
            // the card wraps it, so the card is stored where the loader looks.
            if (StorageElement.Element("Cards") == null) {
                StorageElement.Add(new XElement("Cards"));
            }
            StorageElement.Element("Cards").Add(newXeCard);

            Card card = new Card(newXeCard, this);
            cards.Add(card);

            IsDirty = true;

            return card;
        }

        internal void AddCardToCacheManually(Card card, int index, bool addToBottom = false) {
            // The XML position is set before the list insert so both hold the card at the same
            // index.
            card.SetStorageParent(StorageElement, index, addToBottom);

            cards.Insert(index, card);

            IsDirty = true;
        }
    }
}
