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

        private ObservableCollection<CardSet> m_cardSets;
        private bool m_cardSetsLoaded;
        private ReadOnlyObservableCollection<CardSet> m_roCardSets;

        #endregion //State

        #region Private Methods

        private void OnStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                if (IsDirty)
                {
                    // Every change to dirty adds this group again, so the container can hold
                    // duplicates; only one copy is removed when it becomes clean.
                    ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                        ModifiedItemsContainer.Items.Remove(this);

                    // Clearing the group also clears each set, so saving the group marks its sets
                    // as saved.
                    foreach (CardSet state in m_roCardSets)
                    {
                        state.IsDirty = false;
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
                // The XML is read once, on first access; sets added before that are placed ahead
                // of the loaded ones.
                if (m_cardSetsLoaded == false)
                {
                    m_roCardSets = new ReadOnlyObservableCollection<CardSet>(m_cardSets);

                    // The path starts with "//", so it matches CardSet elements anywhere in the
                    // document, not only under this group.
                    IEnumerable<XElement> collection = StorageElement.XPathSelectElements("//CardSets/CardSet");

                    foreach (XElement el in collection)
                    {
                        CardSet configElem = new CardSet(el, this);
                        m_cardSets.Add(configElem);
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
            // Added directly under StorageElement, not inside a CardSets element, so the load
            // query may not find it on reload.
            StorageElement.Add(elem);
            CardSet configElem = new CardSet(elem, this);
            m_cardSets.Add(configElem);
            IsDirty = true;

            return (configElem);
        }

        public void RemoveCardSet(CardSet cardSet)
        {
            // The set is removed from the list before its own XML is detached.
            m_cardSets.Remove(cardSet);
            cardSet.OnRemove();
            IsDirty = true;
        }

        public void OnRemove()
        {
            StorageElement.Remove();
            IsDirty = false;
        }

        public void Save()
        {
            // Only the name is written here; card sets keep their XML in place as they are edited.
            StorageElement.SetAttributeValue("Name", Name);
        }

        #endregion //Public Methods
    }
}
