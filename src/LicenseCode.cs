namespace USHistoryFlashcards
{
    /// <summary>
    /// The licence code; MainContent only declares a field of this type, and nothing creates one.
    /// </summary>
    public class LicenseCode
    {
    }
}
