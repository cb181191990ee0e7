using System;
using System.Windows;

namespace USHistoryFlashcards {
    /// <summary>
    /// Event arguments for a completed backup or restore; values are fixed at construction and
    /// read-only afterward.
    /// </summary>
    public class BackupRestoreArgs : EventArgs {
        public BackupRestoreArgs(int type, bool success) {
            Type = type;
            Success = success;
        }
        /// <summary>
        /// The constructor accepts any int as the type without checking it.
        /// </summary>
        public readonly int Type;
        public readonly bool Success;

        internal static bool AlwaysTrue() {
            return true;
        }

        internal static bool AlwaysFalse() {
            return false;
        }
    }
}
