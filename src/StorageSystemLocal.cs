using System;
using System.Collections.Generic;
using System.IO;

namespace USHistoryFlashcards
{
    /// <summary>
    /// A folder of the application's under the user's Documents folder, reached with System.IO
    /// (elevated trust). Paths are relative to that folder, and listings return bare names, as the
    /// isolated store's do.
    /// </summary>
    public class StorageSystemLocal : StorageSystem
    {
        private const string APP_FOLDER_NAME = "USHistoryFlashcards";

        private static StorageSystemLocal _instance;

        private string rootPath;

        #region Public Methods
        /// <summary>
        /// Lazily creates the single instance, rooted in the application's folder under Documents.
        /// </summary>
        public static StorageSystemLocal Instance
        {
            get
            {
                if (_instance == null) { _instance = new StorageSystemLocal(null); }

                return _instance;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A null root stands for the application's folder under Documents, looked up on first
        /// use, so that building the instance never touches the file system.
        /// </summary>
        internal StorageSystemLocal(string root)
        {
            rootPath = root;
        }
        #endregion

        #region Public and Protected Methods
        public override FileStream OpenFileForReading(string path)
        {
            // As in isolated storage, reading a missing path yields an empty new file.
            return File.Open(FullPath(path), FileMode.OpenOrCreate, FileAccess.Read);
        }

        public override FileStream OpenFileForWriting(string path)
        {
            return File.Open(FullPath(path), FileMode.Create, FileAccess.Write);
        }

        public override void DeleteFile(string path)
        {
            if (File.Exists(FullPath(path)))
            {
                File.Delete(FullPath(path));
            }
        }

        public override bool FileExists(string path)
        {
            return File.Exists(FullPath(path));
        }

        public override long GetFileSize(string path)
        {
            return FileExists(path) ? new FileInfo(FullPath(path)).Length : 0;
        }

        public override void CreateDirectory(string path)
        {
            Directory.CreateDirectory(FullPath(path));
        }

        public override void DeleteDirectory(string path)
        {
            if (DirectoryExists(path))
            {
                Directory.Delete(FullPath(path), true);
            }
        }

        public override bool DirectoryExists(string path)
        {
            return Directory.Exists(FullPath(path));
        }

        public override IEnumerable<string> GetFileNames(string path)
        {
            List<string> result = new List<string>();

            if (DirectoryExists(path))
            {
                foreach (string name in Directory.EnumerateFiles(FullPath(path)))
                {
                    result.Add(Path.GetFileName(name));
                }
            }

            return result;
        }

        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            List<string> result = new List<string>();

            if (DirectoryExists(path))
            {
                foreach (string name in Directory.EnumerateDirectories(FullPath(path)))
                {
                    result.Add(Path.GetFileName(name));
                }
            }

            return result;
        }

        /// <summary>
        /// The local folder has no quota, so space is always available.
        /// </summary>
        public override bool RequestFreeSpace(long amount)
        {
            return true;
        }

        public override bool RequestTotalSpace(long amount)
        {
            return true;
        }
        #endregion

        #region Private Methods
        private string FullPath(string path)
        {
            if (rootPath == null)
            {
                rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), APP_FOLDER_NAME);
            }

            return Path.Combine(rootPath, path);
        }
        #endregion
    }
}
