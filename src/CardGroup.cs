/*
 * Wraps one group's XML element and lists its card sets in a read-only observable collection,
 * built on first read from the CardSets/CardSet child elements. Adding or removing a set changes
 * the backing list, and adding also changes the XML, and each one marks the group dirty. The group
 * listens to its own PropertyChanged: becoming dirty adds it to ModifiedItemsContainer.Items, and
 * becoming clean removes it and clears the flag on each of its sets. Save writes only the Name
 * attribute back to the element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;

namespace USHistoryFlashcards
{
    public class CardGroup : EditingBase, ISerialization
    {
        #region State

        /// <summary>
        /// Backing list for CardSets; only this class adds to or removes from it, and callers see
        /// it through m_roCardSets.
        /// </summary>
        private ObservableCollection<CardSet> m_cardSets;
        private bool m_cardSetsLoaded;
        /// <summary>
        /// Created on the first read of CardSets; it wraps m_cardSets, so later adds and removes
        /// show through it.
        /// </summary>
        private ReadOnlyObservableCollection<CardSet> m_roCardSets;

        #endregion //State

        #region Constructors

        public CardGroup(XElement storageElement)
            : base(storageElement)
        {
            m_cardSets = new ObservableCollection<CardSet>();
            // Handles the group's own change notifications so that changes to IsDirty keep
            // ModifiedItemsContainer.Items in step.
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
                    ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    // The Contains check keeps the removal from running when the group was never
                    // listed.
                    if (ModifiedItemsContainer.Items.Contains(this))
                        ModifiedItemsContainer.Items.Remove(this);

                    // A clean group means clean sets, so OnRemove, which clears IsDirty, also
                    // clears the flag on every loaded set.
                    foreach (CardSet cardSet in m_roCardSets)
                    {
                        cardSet.IsDirty = false;
                    }
                }
            }
        }

        #endregion //Private Methods

        #region Public Properties

        public ReadOnlyObservableCollection<CardSet> CardSets
        {
            get
            {
                // The XML is read once, on first access; a set added before that is in the XML
                // as well, so it would be listed twice (Storage.Load and the tree read it first).
                if (m_cardSetsLoaded == false)
                {
                    m_roCardSets = new ReadOnlyObservableCollection<CardSet>(m_cardSets);

                    // The path is relative, so it matches only the CardSet elements of this group.
                    IEnumerable<XElement> collection = StorageElement.XPathSelectElements("CardSets/CardSet");

                    foreach (XElement cardSetElement in collection)
                    {
                        CardSet cardSet = new CardSet(cardSetElement, this);
                        m_cardSets.Add(cardSet);
                    }
                    m_cardSetsLoaded = true;
                }

                return m_roCardSets;
            }
        }

        #endregion //Public Properties

        #region Public Methods

        public CardSet AddCardSet()
        {
            XElement elem = new XElement("CardSet");
            // Added inside this group's CardSets element (created when missing), where the load
            // query finds it on reload.
            if (StorageElement.Element("CardSets") == null)
                StorageElement.Add(new XElement("CardSets"));
            StorageElement.Element("CardSets").Add(elem);
            CardSet cardSet = new CardSet(elem, this);
            m_cardSets.Add(cardSet);
            // Through OnStatePropertyChanged this lists the group in ModifiedItemsContainer.Items.
            IsDirty = true;

            return cardSet;
        }

        public void RemoveCardSet(CardSet cardSet)
        {
            // Only the in-memory list is changed here; the set's own OnRemove is called next.
            m_cardSets.Remove(cardSet);
            cardSet.OnRemove();
            IsDirty = true;
        }

        public void OnRemove()
        {
            // Detaches this group's element from its parent XML tree, and clearing IsDirty then
            // drops the group from the modified list.
            StorageElement.Remove();
            IsDirty = false;
        }

        public void Save()
        {
            // Only the group name is written here; card sets are not saved by this method.
            StorageElement.SetAttributeValue("Name", Name);
        }

        #endregion //Public Methods
    }
}
