namespace USHistoryFlashcards
{
    /// <summary>
    /// One card face whose text matched a search in CardSearchWindow, with the group, set and card
    /// it belongs to, so the storage browser can select it.
    /// </summary>
    public class SearchResult
    {
        public CardGroup CardGroup { get; set; }
        public CardSet CardSet { get; set; }
        public Card Card { get; set; }
        public CardFace CardFace { get; set; }
        /// <summary>
        /// The face's text as searched; the results grid shows it.
        /// </summary>
        public string Text { get; set; }
    }
}
