/*
 * Defines an abstract file and directory store: derived classes supply opening, deleting,
 * existence, size, listing and space-request operations, and the shared helpers build on them.
 * CopyFrom moves a file from another store into this one through CopyStreams. DumpDirectory walks
 * a directory tree recursively using only the two listing methods.
 */
using System.Collections.Generic;
using System.IO;

namespace USHistoryFlashcards
{
    public abstract class StorageSystem
    {
        /// <summary>
        /// Attribute of an image asset holding its web address.
        /// </summary>
        public const string URL = "imageUrl";
        /// <summary>
        /// Attribute of an image asset holding the name of its stored file.
        /// </summary>
        public const string SRC = "file";

        public abstract FileStream OpenFileForReading(string path);
        public abstract FileStream OpenFileForWriting(string path);

        public abstract void DeleteFile(string path);
        public abstract bool FileExists(string path);
        public abstract long GetFileSize(string path);

        public abstract void CreateDirectory(string path);
        public abstract void DeleteDirectory(string path);
        public abstract bool DirectoryExists(string path);
        public abstract IEnumerable<string> GetFileNames(string path);
        public abstract IEnumerable<string> GetDirectoryNames(string path);

        public abstract bool RequestFreeSpace(long amount);
        public abstract bool RequestTotalSpace(long amount);

        // For debugging
        public void DumpDirectory(string path = "")
        {
            // Names are enumerated but unused, so the derived listing call still runs for every
            // directory in the tree.
            foreach (string fileName in GetFileNames(path))
            {
                // Don't do anything, just call the getter
            }
            
            foreach (string dirName in GetDirectoryNames(path))
            {
                DumpDirectory(Path.Combine(path, dirName));
            }
        }
        public void CopyFrom(StorageSystem source, string srcPath, string dstPath)
        {
            // A missing source file is skipped silently, leaving the destination untouched.
            if (source.FileExists(srcPath))
            {
                using (Stream sourceStream = source.OpenFileForReading(srcPath))
                using (Stream targetStream = OpenFileForWriting(dstPath))
                {
                    CopyStreams(sourceStream, targetStream);
                }
            }
        }
        public static void CopyStreams(Stream inputStream, Stream outputStream)
        {
            // The input must be seekable; it is rewound so the copy starts from the first byte
            // whatever its current position.
            inputStream.Seek(0, SeekOrigin.Begin);
            // Disposing the reader and writer also closes both streams passed in, so callers
            // cannot use them afterwards.
            using (BinaryReader reader = new BinaryReader(inputStream))
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                // The whole input is read into one array sized by casting its length to int, so it
                // must fit in memory.
                byte[] data = reader.ReadBytes((int)reader.BaseStream.Length);
                writer.Write(data);
            }
        }
    }
}
