/*
 * Implements the StorageSystem file and directory operations on the application's per-user
 * isolated storage, reached through one lazily created instance. Each operation opens the user
 * store, does its work, and disposes the store handle before returning. Existence checks mean that
 * missing paths give false, zero, an empty list or no action instead of an exception.
 * DeleteDirectory uses GetDirectoryNames and GetFileNames to empty a folder before removing it.
 * The two space-request methods round quota growth up in 25 MB steps and return false after
 * showing any exception in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

namespace USHistoryFlashcards
{
    public class StorageSystemIsolated : StorageSystem
    {
        /// <summary>
        /// Created on the first read of Instance and never replaced afterwards.
        /// </summary>
        private static StorageSystemIsolated _instance;

        #region Public Methods
        public static StorageSystemIsolated Instance
        {
            get
            {
                // The storage system is just an empty wrapper around some static 
                // methods, so it doesn't matter that multiple threads could use it at once
                if (_instance == null) { _instance = new StorageSystemIsolated(); }

                return _instance;
            }
        }
        #endregion

        #region Private Constructors and Destructors
        private StorageSystemIsolated() { }
        #endregion
        
        #region Public and Protected Methods
        /// <summary>
        /// OpenOrCreate means reading a path that does not exist creates an empty file rather than
        /// throwing. The caller owns the returned stream and must close it.
        /// </summary>
        public override FileStream OpenFileForReading(string path)
        {
            FileStream result = null;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                result = iso.OpenFile(path, FileMode.OpenOrCreate, FileAccess.Read);
            }

            return result;
        }

        public override FileStream OpenFileForWriting(string path)
        {
            FileStream result = null;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates an existing file, so every write starts from an empty
                // file.
                result = iso.OpenFile(path, FileMode.Create, FileAccess.Write);
            }

            return result;
        }

        public override void DeleteFile(string path)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(path))
                {
                    iso.DeleteFile(path);
                }
            }
        }

        public override bool FileExists(string path)
        {
            bool result = false;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                result = iso.FileExists(path);
            }

            return result;
        }

        public override long GetFileSize(string path)
        {
            long result = 0;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(path))
                {
                    // The file is opened only to read its Length, and the using block closes it
                    // straight away.
                    using (IsolatedStorageFileStream stream = iso.OpenFile(path, FileMode.Open))
                    {
                        result = stream.Length;
                    }
                }
            }

            return result;
        }

        
        public override void CreateDirectory(string path)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!iso.DirectoryExists(path))
                {
                    iso.CreateDirectory(path);
                }
            }
        }

        public override void DeleteDirectory(string path)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.DirectoryExists(path))
                {
                    // IsolatedStorageFile.DeleteDirectory needs an empty directory, so
                    // subdirectories are removed first, recursively, and then the files. Each
                    // level of recursion opens its own store handle.
                    foreach (string dir in GetDirectoryNames(path))
                    {
                        DeleteDirectory(Path.Combine(path, dir));
                    }

                    foreach (string file in GetFileNames(path))
                    {
                        iso.DeleteFile(Path.Combine(path, file));
                    }

                    iso.DeleteDirectory(path);
                }
            }
        }

        public override bool DirectoryExists(string path)
        {
            bool result = false;

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                result = iso.DirectoryExists(path);
            }

            return result;
        }

        public override IEnumerable<string> GetFileNames(string path)
        {
            List<string> result = new List<string>();

            // A missing directory gives an empty list. The store is opened once by DirectoryExists
            // and again for the listing.
            if (DirectoryExists(path))
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The "*" pattern lists every file directly inside path. The names come back
                    // without the directory, which is why DeleteDirectory combines them with path
                    // again.
                    foreach (string name in iso.GetFileNames(Path.Combine(path, "*")))
                    {
                        result.Add(name);
                    }
                }
            }

            return result;
        }

        public override IEnumerable<string> GetDirectoryNames(string path)
        {
            List<string> result = new List<string>();

            if (DirectoryExists(path))
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (string name in iso.GetDirectoryNames(Path.Combine(path, "*")))
                    {
                        result.Add(name);
                    }
                }
            }

            return result;
        }

        public override bool RequestFreeSpace(long amount)
        {
            bool isAvailable = false;

            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Request 10% extra space (Silverlight seems to have rounding errors with IOS)
                    long requested = amount * 110 / 100;

                    if (iso.AvailableFreeSpace < requested)
                    {
                        // The target quota is the space already used plus the padded request, so
                        // existing data keeps its room.
                        long newQuotaSize = iso.UsedSize + requested;
                        long increaseAmount = 1024 * 1024 * 25;
                        // Rounds up to the next multiple of 26,214,400 bytes (25 MB) and always
                        // adds a step. For example, 10 MB used plus 20 MB requested is 30 MB,
                        // which becomes 50 MB; exactly 25 MB also becomes 50 MB.
                        newQuotaSize = (newQuotaSize / increaseAmount + 1) * increaseAmount;

                        // The result of IncreaseQuotaTo becomes the return value, so a refused
                        // increase reports false.
                        isAvailable = iso.IncreaseQuotaTo(newQuotaSize);
                    }
                    else
                    {
                        isAvailable = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is shown to the user, and isAvailable stays false.
                MessageBox.Show(e.Message);
            }

            return isAvailable;
        }

        public override bool RequestTotalSpace(long amount)
        {
            bool isAvailable = false;

            try
            {
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Request 10% extra space (Silverlight seems to have rounding errors with IOS)
                    long requested = amount * 110 / 100;

                    // The padded amount is compared with the whole quota, not with free space, so
                    // the space already used does not count here. For example, 40 MB pads to 44
                    // MB, and if the quota is smaller it rounds up to 50 MB.
                    if (iso.Quota < requested)
                    {
                        long newQuotaSize = requested;
                        long increaseAmount = 1024 * 1024 * 25;
                        newQuotaSize = (newQuotaSize / increaseAmount + 1) * increaseAmount;

                        isAvailable = iso.IncreaseQuotaTo(newQuotaSize);
                    }
                    else
                    {
                        isAvailable = true;
                    }
                }
            }
            catch (Exception e)
            {
                // As in RequestFreeSpace, a failure is shown to the user and the method returns
                // false.
                MessageBox.Show(e.Message);
            }

            return isAvailable;
        }
        #endregion
    }
}
