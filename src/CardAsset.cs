namespace USHistoryFlashcards
{
    /// <summary>
    /// Attribute and type names of the assetFront and assetBack elements of a card.
    /// </summary>
    public static class CardAsset
    {
        public const string TYPE_NAME = "type";
        public const string TEXT_TYPE_NAME = "TEXT";
        public const string IMAGE_TYPE_NAME = "IMAGE";
        public const string VIDEO_TYPE_NAME = "VIDEO";
        public const string POSTENCODED_NAME = "postEncoded";
    }
}
