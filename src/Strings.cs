namespace USHistoryFlashcards
{
    /// <summary>
    /// Texts shown by the settings window.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Asks before the settings are put back to their defaults
        /// </summary>
        public const string SettingsResetMsg = "Reset all settings to their default values?";

        /// <summary>
        /// Title of the reset question
        /// </summary>
        public const string Reset = "Reset";
    }
}
