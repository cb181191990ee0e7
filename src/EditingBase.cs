using System.ComponentModel;
using System.Xml.Linq;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Base of the items kept in XML storage (card groups, card sets and cards): the storage
    /// element, the name, and the dirty, selection and editing flags, each raising PropertyChanged.
    /// </summary>
    public class EditingBase : INotifyPropertyChanged
    {
        #region State

        private string name;
        private bool isDirty;
        private bool isSelected;
        private bool isEditing;

        #endregion //State

        #region Constructors

        public EditingBase()
        {
        }

        public EditingBase(XElement storageElement)
        {
            StorageElement = storageElement;

            // The name is read from the element's Name attribute; Save writes it back there.
            XAttribute nameAttribute = storageElement.Attribute("Name");
            if (nameAttribute != null)
            {
                name = nameAttribute.Value;
            }
        }

        #endregion //Constructors

        #region Public Properties

        /// <summary>
        /// The element that holds this item in the storage document.
        /// </summary>
        public XElement StorageElement { get; protected set; }

        /// <summary>
        /// A changed name marks the item dirty before "Name" is raised.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    IsDirty = true;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Marking an item dirty also marks storage dirty, so App.Save writes the file. Setting it
        /// to true always raises "IsDirty", so an item that was saved and is changed again joins
        /// ModifiedItemsContainer again.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (value)
                {
                    Storage.IsDirty = true;
                }

                if (isDirty != value || value)
                {
                    isDirty = value;
                    NotifyPropertyChanged("IsDirty");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    NotifyPropertyChanged("IsEditing");
                }
            }
        }

        #endregion //Public Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion //Events
    }
}
