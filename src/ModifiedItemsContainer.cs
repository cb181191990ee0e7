using System.Collections.Generic;

namespace USHistoryFlashcards
{
    /// <summary>
    /// The items changed since the last save; App.Save saves each of them and then clears the list.
    /// </summary>
    public static class ModifiedItemsContainer
    {
        private static List<ISerialization> items = new List<ISerialization>();

        public static List<ISerialization> Items
        {
            get { return items; }
        }
    }
}
