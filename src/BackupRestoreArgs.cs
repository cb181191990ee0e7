using System;
using System.Windows;

namespace USHistoryFlashcards {
    /// <summary>
    /// Event arguments for a completed backup or restore; values are fixed at construction and
    /// read-only afterward.
    /// </summary>
    public class BackupRestoreArgs : EventArgs {
        /// <summary>
        /// The operation that raised Done, carried in Type.
        /// </summary>
        public const int BackupEvent = 0;
        public const int RestoreEvent = 1;
        public const int DeleteEvent = 2;
        public const int ImportEvent = 3;
        public const int ExportEvent = 4;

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

    /// <summary>
    /// The Type values the settings window handles when a restore point is restored or deleted.
    /// </summary>
    public static class BackupRestoreCallbackType {
        public const int Completed = BackupRestoreArgs.RestoreEvent;
        public const int Deleted = BackupRestoreArgs.DeleteEvent;
    }
}
