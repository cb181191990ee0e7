using System.Windows.Input;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Keyboard state helpers
    /// </summary>
    public static class KeyboardTools
    {
        /// <summary>
        /// Returns true when every one of the given modifier keys is held down
        /// </summary>
        public static bool IsKeyDown(ModifierKeys modifierKeys)
        {
            return (Keyboard.Modifiers & modifierKeys) == modifierKeys;
        }
    }
}
