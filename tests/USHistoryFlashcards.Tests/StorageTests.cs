/*
 * Tests the storage and encryption layer against real folders under a temporary root. They cover
 * an encrypted save and load round trip, stream positions around Encrypt and Decrypt, file copies
 * between two local storage roots, and where the shared instance is rooted. xUnit builds a new
 * class instance for each test, so every test gets its own root and Dispose removes it afterwards.
 * The two helpers follow the same call order that saving and loading the data file need.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace USHistoryFlashcards.Tests
{
    public class StorageTests : IDisposable
    {
        private const string PassPhrase = "test pass phrase";

        /// <summary>
        /// A GUID in the folder name keeps every test instance on its own folder, so tests never
        /// see each other's files.
        /// </summary>
        private readonly string tempRoot = Path.Combine(Path.GetTempPath(), "ushf-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A test may never create the root, and deleting a missing folder throws; the
            // recursive delete also removes every file the test wrote.
            if (Directory.Exists(tempRoot))
            {
                Directory.Delete(tempRoot, true);
            }
        }

        /// <summary>
        /// Writes the document as Storage.Save does: serialise, rewind, encrypt, copy to storage.
        /// </summary>
        private static void SaveEncrypted(StorageSystem storage, string path, XDocument doc, string passPhrase)
        {
            using (MemoryStream plain = new MemoryStream())
            {
                doc.Save(plain);
                // Without the rewind Encrypt would start at the end of the written XML, because it
                // reads from the input's current position, as the second test shows.
                plain.Seek(0, SeekOrigin.Begin);
                using (MemoryStream cipher = new MemoryStream())
                {
                    EncryptionUtility.Encrypt(plain, passPhrase, cipher);
                    Assert.True(storage.RequestFreeSpace(cipher.Length));
                    using (Stream target = storage.OpenFileForWriting(path))
                    {
                        // Encrypt leaves the cipher stream at position 0, so this copy writes the
                        // whole ciphertext.
                        StorageSystem.CopyStreams(cipher, target);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the document as Storage.Load does: open, decrypt, parse.
        /// </summary>
        private static XDocument LoadEncrypted(StorageSystem storage, string path, string passPhrase)
        {
            using (Stream input = storage.OpenFileForReading(path))
            {
                // The decrypted stream is parsed fully before the using block disposes the file
                // stream.
                return XDocument.Load(EncryptionUtility.Decrypt(input, passPhrase));
            }
        }

        [Fact]
        public void DataFileRoundTripsEncryptedAndNeedsThePassPhrase()
        {
            StorageSystem storage = new StorageSystemLocal(tempRoot);
            storage.CreateDirectory("data");
            XDocument doc = XDocument.Parse(
                "<IdiomFile><CardGroups><CardGroup Name=\"History\"><CardSets><CardSet Name=\"1776\"><Cards>" +
                "<Card status=\"new\"><assetFront type=\"TEXT\" data=\"Declaration\" /></Card>" +
                "</Cards></CardSet></CardSets></CardGroup></CardGroups></IdiomFile>");

            SaveEncrypted(storage, "data/Content.xml", doc, PassPhrase);

            byte[] stored = File.ReadAllBytes(Path.Combine(tempRoot, "data", "Content.xml"));
            // The readable card text must not appear anywhere in the bytes on disk.
            Assert.DoesNotContain("Declaration", System.Text.Encoding.UTF8.GetString(stored));
            Assert.Equal(doc.ToString(), LoadEncrypted(storage, "data/Content.xml", PassPhrase).ToString());
            // ThrowsAny accepts any failure type, since a wrong pass phrase may fail in decryption
            // or later in XML parsing.
            Assert.ThrowsAny<Exception>(() => LoadEncrypted(storage, "data/Content.xml", "wrong pass phrase"));
        }

        [Fact]
        public void EncryptReadsFromTheInputPositionAndLeavesTheOutputOpenAtItsStart()
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes("skip<IdiomFile />");
            MemoryStream input = new MemoryStream(data);
            // Skipping the four bytes of "skip" means only "<IdiomFile />" should be encrypted,
            // which the decrypted text at the end confirms.
            input.Seek(4, SeekOrigin.Begin);
            MemoryStream output = new MemoryStream();

            EncryptionUtility.Encrypt(input, PassPhrase, output);

            Assert.True(output.CanRead);
            Assert.Equal(0, output.Position);
            Stream plain = EncryptionUtility.Decrypt(output, PassPhrase);
            Assert.Equal(0, plain.Position);
            Assert.Equal("<IdiomFile />", new StreamReader(plain).ReadToEnd());
        }

        [Fact]
        public void BackupCopiesBetweenLocalRootsAsBackupRestoreDoes()
        {
            StorageSystem main = new StorageSystemLocal(Path.Combine(tempRoot, "main"));
            StorageSystem backup = new StorageSystemLocal(Path.Combine(tempRoot, "backup"));
            main.CreateDirectory("data");
            File.WriteAllText(Path.Combine(tempRoot, "main", "data", "Content.xml"), "library");
            File.WriteAllText(Path.Combine(tempRoot, "main", "data", "image.png"), "png");

            string pointPath = Path.Combine("Backups", "634000000000000000");
            backup.CreateDirectory(Path.Combine(pointPath, "data"));
            foreach (string name in main.GetFileNames("data"))
            {
                backup.CopyFrom(main, Path.Combine("data", name), Path.Combine(pointPath, "data", name));
            }
            // Copying a file that main lacks must neither throw nor create a file, as the later
            // FileExists check proves.
            backup.CopyFrom(main, Path.Combine("data", "missing.png"), Path.Combine(pointPath, "data", "missing.png"));

            Assert.Equal(new[] { "634000000000000000" }, backup.GetDirectoryNames("Backups").ToArray());
            Assert.Equal(new[] { "Content.xml", "image.png" }, backup.GetFileNames(Path.Combine(pointPath, "data")).OrderBy(n => n).ToArray());
            Assert.False(backup.FileExists(Path.Combine(pointPath, "data", "missing.png")));
            // "library" is seven characters, and File.WriteAllText writes UTF-8 with no byte order
            // mark, so the copy must be exactly 7 bytes.
            Assert.Equal(7, backup.GetFileSize(Path.Combine(pointPath, "data", "Content.xml")));
            // Listing a folder that does not exist gives an empty result instead of throwing.
            Assert.Empty(backup.GetFileNames("NoSuchFolder"));

            backup.DeleteFile(Path.Combine(pointPath, "data", "missing.png"));
            // DeleteDirectory removes Backups together with the folders and files under it, which
            // leaves the backup root with no folders.
            backup.DeleteDirectory("Backups");

            Assert.False(backup.DirectoryExists("Backups"));
            Assert.Empty(backup.GetDirectoryNames(""));
        }

        [Fact]
        public void InstanceIsRootedInTheAppFolderUnderDocuments()
        {
            // The Documents folder is pointed at a temporary folder before the instance's first use.
            Environment.SetEnvironmentVariable("HOME", tempRoot);
            Directory.CreateDirectory(Path.Combine(tempRoot, "Documents"));
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "USHistoryFlashcards");
            // Guards that the redirect took effect before Instance is first touched, so the test
            // never writes into a real Documents folder.
            Assert.StartsWith(tempRoot, appFolder);

            StorageSystemLocal.Instance.CreateDirectory("Backups");

            Assert.True(Directory.Exists(Path.Combine(appFolder, "Backups")));
            // Instance hands back the same object on every access.
            Assert.Same(StorageSystemLocal.Instance, StorageSystemLocal.Instance);
        }
    }
}
