namespace USHistoryFlashcards
{
    /// <summary>
    /// An item that writes its changes into the storage document when App.Save runs.
    /// </summary>
    public interface ISerialization
    {
        void Save();
    }
}
