namespace USHistoryFlashcards
{
    /// <summary>
    /// Texts shown by the storage browser, looked up by id: TextItems.Instance[TextItems.Warning_id]
    /// </summary>
    public class TextItems
    {
        public const int ConfirmDeletion_id = 0;
        public const int Warning_id = 1;
        public const int NewGroup_id = 2;
        public const int NewSet_id = 3;
        public const int ImportError_id = 4;
        public const int ImportErrorTitle_id = 5;
        public const int ImportTitle_id = 6;
        public const int ImportInfo_id = 7;
        public const int Information_id = 8;

        private static TextItems instance;

        private string[] texts = new string[]
            {
                "Delete the selected groups and sets with all of their cards?",
                "Warning",
                "New Group",
                "New Set",
                "Select the card set to import the cards into.",
                "Import",
                // Used as the open-file dialog's filter
                "Text Files (*.txt)|*.txt",
                "The cards have been imported. The application will now close; start it again to see them.",
                "Information"
            };

        /// <summary>
        /// The single instance
        /// </summary>
        public static TextItems Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TextItems();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the text of the given id
        /// </summary>
        public string this[int id]
        {
            get { return texts[id]; }
        }
    }
}
