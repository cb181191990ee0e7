namespace USHistoryFlashcards
{
    /// <summary>
    /// Shared access to the application's text resources.
    /// </summary>
    public static class Helper
    {
        public static readonly AppResources appResources = new AppResources();
    }

    /// <summary>
    /// Texts shown by the application.
    /// </summary>
    public class AppResources
    {
        /// <summary>
        /// Name of the front face of a card.
        /// </summary>
        public string CardFaceFront
        {
            get { return "Front"; }
        }

        /// <summary>
        /// Name of the back face of a card.
        /// </summary>
        public string CardFaceBack
        {
            get { return "Back"; }
        }
    }
}
