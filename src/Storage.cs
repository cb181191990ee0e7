/*
 * Keeps the flashcard data as one XML document in the static XDoc, stores it encrypted, and turns
 * its elements into card groups, sets, cards and canvas layouts. Load seeds main storage from
 * bundled resources when its marker file is missing, makes sure an encrypted data file exists,
 * decrypts it into XDoc and wraps each CardGroup element. Save serializes XDoc, encrypts it with
 * the same pass phrase and writes it back. LoadCardFace and SaveCardFace convert between
 * assetFront or assetBack elements and the children of a fixed-size Canvas, storing positions and
 * sizes as fractions of that canvas. The asset list properties walk the same group, set and card
 * path and filter card descendants by type and attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Xml.XPath;

namespace USHistoryFlashcards
{
    /// <summary>
    /// Every member is static, so XDoc, IsDirty and the storage choices are shared by the whole
    /// program. XDoc must be loaded by Load before any method here that reads it is called.
    /// </summary>
    public class Storage
    {
        /// <summary>
        /// Layout size of a card face. Asset geometry is saved as fractions of these values, so a
        /// stored width of 0.5 becomes 200 on a 400-wide canvas.
        /// </summary>
        public const double CANVAS_W = 400.0;
        public const double CANVAS_H = 307.87;

        /// <summary>
        /// Folder of the stored image files; OpenDataFileForReading reads from it.
        /// </summary>
        public const string INTERNAL_STORAGE_PATH = App.DATA_DIR;

        // Default storage: Isolated storage for standalone mode
        static private StorageSystem mainStorage = StorageSystemIsolated.Instance;

        /// <summary>
        /// Used only by GetRestorePointList here, to list the restore folders.
        /// </summary>
        static private StorageSystem backupStorage = StorageSystemLocal.Instance;

        /// <summary>
        /// In-memory document for all card data. Load replaces it, Save writes it, and
        /// CreateCardGroup and SaveCardFace edit it in place.
        /// </summary>
        public static XDocument XDoc;

        // We don't want this stored in the data file or easily broken.
        // It doesn't need to be secure as it only protects from casual snooping - tamper proofing to a small degree.
        static string DataPassPhrase = "PASSPHRASE_PLACEHOLDER";

        static public bool IsDirty { get; set; }

        static public StorageSystem MainStorage
        {
            get { return mainStorage; }
        }

        static public StorageSystem BackupStorage
        {
            get { return backupStorage; }
        }

        /// <summary>
        /// Appends an empty CardGroup element to the live XDoc and wraps it. The change is neither
        /// saved nor marked dirty here, and XDoc must already have a root or this throws.
        /// </summary>
        static public CardGroup CreateCardGroup(string name)
        {
            // Create in memory
            XElement xElemCardGrp = new XElement("CardGroup");
            // Added inside CardGroups (created when missing), where Load looks for groups.
            if (XDoc.Root.Element("CardGroups") == null)
            {
                XDoc.Root.Add(new XElement("CardGroups"));
            }
            XDoc.Root.Element("CardGroups").Add(xElemCardGrp);

            CardGroup cardGrp = new CardGroup(xElemCardGrp);
            cardGrp.Name = name;
            return cardGrp;
        }

        /// <summary>
        /// Builds restore points from the folder names in the backup restore directory. Each name
        /// is parsed as a tick count, so a folder whose name is not a whole number, such as "abc",
        /// is skipped.
        /// </summary>
        static public List<DateTime> GetRestorePointList()
        {
            List<DateTime> restorePointList = new List<DateTime>();
            try
            {
                // ToArray reads all the names before the loop starts.
                string[] restorePoints = BackupStorage.GetDirectoryNames(App.RESTORE_APP_DIRECTORY).ToArray();
                foreach (string restorePoint in restorePoints)
                {
                    long timeValue = 0;
                    if (long.TryParse(restorePoint, out timeValue))
                    {
                        // A tick count outside DateTime's range throws. The empty catch below then
                        // returns only the points gathered so far, and any failure to list the
                        // folders gives an empty list.
                        restorePointList.Add(new DateTime(timeValue));
                    }
                }
            }
            catch { }

            return restorePointList;
        }

        /// <summary>
        /// Serializes XDoc to memory, encrypts it, asks main storage for room and overwrites the
        /// data file. Any exception is reported in a message box and not rethrown, so callers
        /// cannot tell that a save failed.
        /// </summary>
        static public void Save()
        {
            try
            {
                using (MemoryStream memStrm = new MemoryStream())
                {
                    XDoc.Save(memStrm);
                    // XDocument.Save leaves the position at the end, so the stream is rewound for
                    // the encryption step to read the whole document.
                    memStrm.Seek(0, SeekOrigin.Begin);
                    using (var encryptedStrm = new MemoryStream())
                    {
                        // Store in storage
                        EncryptionUtility.Encrypt(memStrm, DataPassPhrase, encryptedStrm);
                        // When the space request is refused, nothing is written, no message is
                        // shown and IsDirty stays as it was.
                        if (MainStorage.RequestFreeSpace(encryptedStrm.Length))
                        {
                            using (Stream strm = MainStorage.OpenFileForWriting(App.DATA_FILENAME))
                            {
                                StorageSystem.CopyStreams(encryptedStrm, strm);
                            }
                            // The dirty flag is cleared only once the file is written, so a failed
                            // save or refused space leaves the changes to be saved again.
                            IsDirty = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Failed to save", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Opens Content.xml in the content folder of main storage. If its first line starts with
        /// "&lt;!", the file is taken as plain XML: it is loaded into XDoc and saved encrypted.
        /// Otherwise XDoc is left unchanged. Load calls this only when the data file already
        /// exists.
        /// </summary>
        static void InitXDoc()
        {
            using (var stream = MainStorage.OpenFileForReading(App.CONTENT_DIR + "Content.xml"))
            {
                // StreamReader may buffer more than one line from the stream, which is why the
                // stream is rewound before XDocument.Load reads it.
                var reader = new System.IO.StreamReader(stream);
                string firstLine = reader.ReadLine();
                if (firstLine != null && firstLine.StartsWith("<!"))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    // After this load, the Save call below overwrites the data file with the
                    // encrypted form, which Load then decrypts.
                    XDoc = XDocument.Load(stream);
                    stream.Close();

                    // Save the staging copy in an encrypted format.
                    Save();
                }
            }
        }

        /// <summary>
        /// Returns every text asset on every card, in document order. Descendants is used, so asset
        /// elements at any depth under a card count. Any descendant without the type attribute
        /// makes .Value throw.
        /// </summary>
        static public List<XElement> TextAssets
        {
            get
            {
                List<XElement> assets = new List<XElement>();

                // Only groups under an IdiomFile root element are found. This is the same path
                // Load uses.
                foreach (XElement xElemCardGrp in XDoc.XPathSelectElements("/IdiomFile/CardGroups/CardGroup"))
                {
                    foreach (XElement xElemCardSet in xElemCardGrp.XPathSelectElements("CardSets/CardSet"))
                    {
                        foreach (XElement xElemCard in xElemCardSet.XPathSelectElements("Cards/Card"))
                        {
                            foreach (XElement xElemAsset in xElemCard.Descendants())
                            {
                                string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;
                                if (type == CardAsset.TEXT_TYPE_NAME)
                                {
                                    assets.Add(xElemAsset);
                                }
                            }
                        }
                    }
                }
                return assets;
            }
        }

        /// <summary>
        /// Image assets that carry an imageUrl attribute, whether or not a file attribute is
        /// present as well.
        /// </summary>
        static public List<XElement> LinkedImageAssets
        {
            get
            {
                List<XElement> assets = new List<XElement>();

                foreach (XElement xElemCardGrp in XDoc.XPathSelectElements("/IdiomFile/CardGroups/CardGroup"))
                {
                    foreach (XElement xElemCardSet in xElemCardGrp.XPathSelectElements("CardSets/CardSet"))
                    {
                        foreach (XElement xElemCard in xElemCardSet.XPathSelectElements("Cards/Card"))
                        {
                            foreach (XElement xElemAsset in xElemCard.Descendants())
                            {
                                string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;
                                if (type == CardAsset.IMAGE_TYPE_NAME)
                                {
                                    XAttribute url = xElemAsset.Attribute("imageUrl");
                                    if (url != null)
                                    {
                                        assets.Add(xElemAsset);
                                    }
                                }
                            }
                        }
                    }
                }
                return assets;
            }
        }

        /// <summary>
        /// Subset of LinkedImageAssets whose elements also have a file attribute. Together with
        /// UnloadedLinkedImageAssets it splits that list into two parts with no overlap.
        /// </summary>
        static public List<XElement> LoadedLinkedImageAssets
        {
            get
            {
                List<XElement> assets = new List<XElement>();

                foreach (XElement xElemCardGrp in XDoc.XPathSelectElements("/IdiomFile/CardGroups/CardGroup"))
                {
                    foreach (XElement xElemCardSet in xElemCardGrp.XPathSelectElements("CardSets/CardSet"))
                    {
                        foreach (XElement xElemCard in xElemCardSet.XPathSelectElements("Cards/Card"))
                        {
                            foreach (XElement xElemAsset in xElemCard.Descendants())
                            {
                                string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;
                                if (type == CardAsset.IMAGE_TYPE_NAME)
                                {
                                    XAttribute url = xElemAsset.Attribute("imageUrl");
                                    if (url != null)
                                    {
                                        XAttribute file = xElemAsset.Attribute("file");
                                        if (file != null)
                                        {
                                            assets.Add(xElemAsset);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return assets;
            }
        }

        /// <summary>
        /// Subset of LinkedImageAssets with an imageUrl but no file attribute. These are the
        /// complement of LoadedLinkedImageAssets.
        /// </summary>
        static public List<XElement> UnloadedLinkedImageAssets
        {
            get
            {
                List<XElement> assets = new List<XElement>();

                foreach (XElement xElemCardGrp in XDoc.XPathSelectElements("/IdiomFile/CardGroups/CardGroup"))
                {
                    foreach (XElement xElemCardSet in xElemCardGrp.XPathSelectElements("CardSets/CardSet"))
                    {
                        foreach (XElement xElemCard in xElemCardSet.XPathSelectElements("Cards/Card"))
                        {
                            foreach (XElement xElemAsset in xElemCard.Descendants())
                            {
                                string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;
                                if (type == CardAsset.IMAGE_TYPE_NAME)
                                {
                                    XAttribute url = xElemAsset.Attribute("imageUrl");
                                    if (url != null)
                                    {
                                        XAttribute file = xElemAsset.Attribute("file");
                                        if (file == null)
                                        {
                                            assets.Add(xElemAsset);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return assets;
            }
        }

        /// <summary>
        /// Resets main storage from resources bundled with the application. It deletes Loader.htm
        /// and the data folder, then reads DirIndex.txt twice: once to total the sizes, and once to
        /// copy each listed file after space is granted. Any exception shows a message and closes
        /// the main window.
        /// </summary>
        static public void InitializeMainStorage()
        {
            try
            {
                MainStorage.DeleteFile("Loader.htm");
                MainStorage.DeleteDirectory("data");
                MainStorage.CreateDirectory("data");

                // Index entries are appended to this prefix as written, so an entry "\x.png"
                // becomes "/x.png" and is read from "_Desktop/data/x.png". It is also written to
                // "/x.png" in storage.
                string APP_BASE_PATH = "_Desktop/data";
                long requiredSize = 0;

                // Get required size
                using (TextReader indexReader = new StreamReader(Application.GetResourceStream(new Uri("_Desktop/data/DirIndex.txt", UriKind.Relative)).Stream))
                {
                    string fileName = indexReader.ReadLine();

                    // Reading stops at the first empty line or at the end of the index, so entries
                    // after a blank line are neither counted nor copied.
                    while (!String.IsNullOrEmpty(fileName))
                    {

                        fileName = fileName.Replace("\\", "/");

                        String filePath = APP_BASE_PATH + fileName;

                        StreamResourceInfo info = Application.GetResourceStream(new Uri(filePath, UriKind.Relative));

                        using (BinaryReader bReader = new BinaryReader(info.Stream))
                        {
                            // Only the resource lengths are summed. The requested size therefore
                            // ignores any per-file overhead in storage.
                            requiredSize += bReader.BaseStream.Length;
                        }

                        fileName = indexReader.ReadLine();
                    }
                }

                // If the space is refused, nothing is copied and no message is shown. Load then
                // goes on as if seeding had succeeded.
                if (MainStorage.RequestFreeSpace(requiredSize))
                {
                    using (TextReader indexReader = new StreamReader(Application.GetResourceStream(new Uri("_Desktop/data/DirIndex.txt", UriKind.Relative)).Stream))
                    {
                        string fileName = indexReader.ReadLine();

                        while (!String.IsNullOrEmpty(fileName))
                        {
                            fileName = fileName.Replace("\\", "/");

                            String filePath = APP_BASE_PATH + fileName;

                            StreamResourceInfo info = Application.GetResourceStream(new Uri(filePath, UriKind.Relative));

                            using (BinaryReader reader = new BinaryReader(info.Stream))
                            {
                                using (Stream fileStrm = MainStorage.OpenFileForWriting(fileName))
                                {
                                    using (BinaryWriter writer = new BinaryWriter(fileStrm))
                                    {
                                        // Each resource is read into memory in one buffer. The int
                                        // cast limits a single file to int.MaxValue bytes.
                                        byte[] buffer = reader.ReadBytes((int)info.Stream.Length);
                                        writer.Write(buffer);
                                    }
                                }
                            }

                            fileName = indexReader.ReadLine();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Application failed to initialize stored content." + ex.Message);
                App.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Startup sequence. First it seeds storage if the data/Loader.htm marker is missing. Next
        /// it converts a plain Content.xml, or creates an empty encrypted file. Then it decrypts
        /// the data file into XDoc and wraps each CardGroup element. Decryption or parse errors are
        /// shown and leave the list empty or partly filled.
        /// </summary>
        static public List<CardGroup> Load()
        {
            // This checks "data/Loader.htm", while InitializeMainStorage deletes "Loader.htm" at
            // the storage root.
            if (!MainStorage.FileExists("data/Loader.htm"))
            {
                InitializeMainStorage();
            }

            if (MainStorage.FileExists(App.DATA_FILENAME))
            {
                InitXDoc();
            }
            else
            {
                // With no data file, an empty document (an IdiomFile root holding an empty
                // CardGroups) is saved encrypted, so the decrypt step below always has a file to
                // read.
                XDoc = new XDocument(new XElement("IdiomFile", new XElement("CardGroups")));
                Save();
            }

            List<CardGroup> xCardGrouplist = new List<CardGroup>();
            try
            {
                // Open data file and rotation info
                if (MainStorage.FileExists(App.DATA_FILENAME))
                {
                    // The data file is always read back through decryption, even straight after
                    // the Save calls above.
                    using (Stream inputStream = MainStorage.OpenFileForReading(App.DATA_FILENAME))
                    {
                        // Rewinds to the start of the file, where decryption must begin.
                        inputStream.Seek(0, SeekOrigin.Begin);
                        var memStrm = EncryptionUtility.Decrypt(inputStream, DataPassPhrase);
                        XDoc = XDocument.Load(memStrm);

                        foreach (XElement xElemCardGrp in XDoc.XPathSelectElements("/IdiomFile/CardGroups/CardGroup"))
                        {
                            CardGroup cardGrp = new CardGroup(xElemCardGrp);
                            xCardGrouplist.Add(cardGrp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The title tells the user that the data will be reset. No reset happens in this
                // method: XDoc keeps whatever was loaded before the failure.
                MessageBox.Show(ex.Message, "Bad Data File - Reset Pending - Use Preserve before next shutdown", MessageBoxButton.OK);
            }

            {
                {
                    // Counts cards across all groups and sets. Above 40, for example three sets of
                    // 15 cards giving 45, the returned list is emptied and a TrialMode window is
                    // shown. Closing that window shuts the application down.
                    int count = 0;

                    foreach (CardGroup cardGrp in xCardGrouplist)
                    {
                        foreach (CardSet cardSet in cardGrp.CardSets)
                        {
                            count += cardSet.Cards.Count();
                        }
                    }
                    if (count > 40)
                    {
                        xCardGrouplist.Clear();
                        TrialMode trainMode = new TrialMode();
                        trainMode.Closed += TrainMode_Closed;
                        trainMode.Show();
                    }
                }
            }

            return xCardGrouplist;
        }

        /// <summary>
        /// Closing the TrialMode window ends the whole application.
        /// </summary>
        private static void TrainMode_Closed(object sender, EventArgs e)
        {
            App.Instance.Shutdown();
        }

        /// <summary>
        /// Builds one CardSet for each CardSets/CardSet child and passes it the owning group. This
        /// method keeps no reference to the new sets.
        /// </summary>
        static public void LoadCardSets(XElement xElemCardGroup, CardGroup cardGroup)
        {
            foreach (XElement xElemCardSet in xElemCardGroup.XPathSelectElements("CardSets/CardSet"))
            {
                new CardSet(xElemCardSet, cardGroup);
            }
        }
        /// <summary>
        /// Appends one Card per Cards/Card element in document order. The collection is not cleared
        /// first, so calling this twice for the same set adds every card again.
        /// </summary>
        static public void LoadCards(XElement xElemCardSet, CardSet cardSet, System.Collections.ObjectModel.ObservableCollection<Card> cardCollection)
        {
            foreach (XElement xElemCard in xElemCardSet.XPathSelectElements("Cards/Card"))
            {
                Card card = new Card(xElemCard, cardSet);
                cardCollection.Add(card);
            }
        }

        /// <summary>
        /// Builds a CANVAS_W by CANVAS_H canvas from the assets of one side. An element matches
        /// when its local name contains "assetFront" or "assetBack", so longer names holding those
        /// words match too. The first failing asset stops the loop, shows the exception and returns
        /// the canvas with the children added so far.
        /// </summary>
        static public Canvas LoadCardFace(XElement xElemCard, bool isFront)
        {
            // Stand up the canvas
            Canvas canvas = new Canvas();
            canvas.Height = CANVAS_H;
            canvas.Width = CANVAS_W;

            // Populate the canvas
            var xElemAssets = from xElemAsset in xElemCard.Descendants()
                              where xElemAsset.Name.LocalName.Contains(isFront ? "assetFront" : "assetBack")
                              select xElemAsset;

            try
            {
                foreach (XElement xElemAsset in xElemAssets)
                {
                    AssignTextAssetInstance(xElemAsset, canvas, isFront);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return canvas;
        }

        /// <summary>
        /// Extracts plain text from the text assets of one side, one list entry per Run in each
        /// Paragraph. Building the box can go through SealTextBox, which writes thumbnailHeight
        /// back into the XML as a side effect.
        /// </summary>
        static public List<string> GetCardFaceText(XElement xElemCard, bool isFront)
        {
            List<string> lines = new List<string>();

            // Populate the canvas
            var xElemAssets = from xElemAsset in xElemCard.Descendants()
                              where xElemAsset.Name.LocalName.Contains(isFront ? "assetFront" : "assetBack")
                              select xElemAsset;

            try
            {
                foreach (XElement xElemAsset in xElemAssets)
                {
                    string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;
                    if (type == CardAsset.TEXT_TYPE_NAME)
                    {
                        RichTextBox elem = CreateTextAsset(xElemAsset) as RichTextBox;
                        if (elem != null)
                        {
                            foreach (Block block in elem.Blocks)
                            {
                                if (block is Paragraph)
                                {
                                    var paragraph = block as Paragraph;
                                    // Line breaks and other inlines hold no Run text of their own.
                                    foreach (Run item in paragraph.Inlines.OfType<Run>())
                                    {
                                        lines.Add(item.Text);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return lines;

        }

        /// <summary>
        /// Copies an incoming stream into storage and returns true only when the copy ran. The
        /// import folder is created, but the file is written through OpenDataFileForWriting, which
        /// places it under App.DATA_DIR. inputStream must support Length for the space request.
        /// </summary>
        static public bool ImportFile(Stream inputStream, string fileName)
        {
            bool retVal = false;

            try
            {
                // Create an import directory (if it doesn't already exist)
                MainStorage.CreateDirectory(App.IMPORT_DIR);

                // Create the new import file stream
                if (MainStorage.RequestFreeSpace(inputStream.Length))
                {
                    using (Stream outputStream = OpenDataFileForWriting(fileName))
                    {
                        // Copy the data stream to the import file stream
                        StorageSystem.CopyStreams(inputStream, outputStream);
                    }
                    // Mark operation a success
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Failed to import", MessageBoxButton.OK);
            }

            return retVal;
        }

        /// <summary>
        /// Path.Combine joins the data folder and the file name, so a name such as "a.png" is
        /// looked up inside App.DATA_DIR.
        /// </summary>
        static public Stream OpenDataFileForReading(string fileName)
        {
            return MainStorage.OpenFileForReading(Path.Combine(App.DATA_DIR, fileName));
        }
        static public Stream OpenDataFileForWriting(string fileName)
        {
            return MainStorage.OpenFileForWriting(Path.Combine(App.DATA_DIR, fileName));
        }

        /// <summary>
        /// Replaces the stored assets of one side with the current canvas children. The other
        /// side's elements are untouched, new elements are appended in canvas.Children order, and
        /// neither IsDirty nor Save is touched here.
        /// </summary>
        static public void SaveCardFace(XElement xElemCard, Canvas canvas, bool isFront)
        {
            // Gather old assets for the side being saved
            List<XElement> oldAssets = new List<XElement>(from xElemAsset in xElemCard.Descendants()
                                                          where xElemAsset.Name.LocalName.Contains(isFront ? "assetFront" : "assetBack")
                                                          select xElemAsset);

            // Remove stale xml
            foreach (var children in oldAssets)
            {
                // The matches are copied into a list first, because removing elements while
                // enumerating Descendants lazily would disturb the enumeration.
                children.Remove();
            }

            // Serialize xml
            foreach (UIElement child in canvas.Children)
            {
                var elem = child as FrameworkElement;

                XElement xElemAsset = new XElement(isFront ? "assetFront" : "assetBack");

                AssignXElementFromTextAsset(elem, xElemAsset, canvas, isFront);

                xElemCard.Add(xElemAsset);
            }
        }

        /// <summary>
        /// Turns stored fractions into canvas units. For example, left 0.25 on a 400-wide canvas
        /// gives 100, and top 0.5 on a 307.87-high canvas gives 153.935. All four attributes must
        /// be present or .Value throws.
        /// </summary>
        static private void AssignTextAssetProportionsFromXElement(FrameworkElement content, XElement xElemLayout, Canvas parent)
        {
            var left = double.Parse(xElemLayout.Attribute("left").Value);
            var top = double.Parse(xElemLayout.Attribute("top").Value);
            var width = double.Parse(xElemLayout.Attribute("width").Value);
            var height = double.Parse(xElemLayout.Attribute("height").Value);

            content.Width = width * parent.Width;
            Canvas.SetTop(content, top * parent.Height);
            content.Height = height * parent.Height;

            Canvas.SetLeft(content, left * parent.Width);
        }

        /// <summary>
        /// Creates the control that matches the asset's type attribute, sizes and places it from
        /// the stored fractions, then adds it to the canvas.
        /// </summary>
        static private void AssignTextAssetInstance(XElement xElemAsset, Canvas parent, bool isFront)
        {
            string type = xElemAsset.Attribute(CardAsset.TYPE_NAME).Value;

            FrameworkElement content = null;
            switch (type)
            {
                case CardAsset.TEXT_TYPE_NAME:
                    content = Storage.CreateTextAsset(xElemAsset);
                    break;

                case CardAsset.IMAGE_TYPE_NAME:
                    content = CreateImageAsset(xElemAsset);
                    break;

                case CardAsset.VIDEO_TYPE_NAME:
                    content = CreateVideoAsset(xElemAsset);
                    break;
            }
            AssignTextAssetProportionsFromXElement(content, xElemAsset, parent);

            parent.Children.Add(content);
        }

        /// <summary>
        /// Stores the box's Xaml HTML-encoded in the data attribute and sets postEncoded.
        /// CreateTextAsset checks for the CardAsset.POSTENCODED_NAME attribute to choose between
        /// assigning Xaml and splitting plain lines.
        /// </summary>
        static public void SaveTextAsset(XElement xElemAsset, FrameworkElement elem)
        {
            xElemAsset.SetAttributeValue(CardAsset.TYPE_NAME, CardAsset.TEXT_TYPE_NAME);
            xElemAsset.SetAttributeValue("data", HttpUtility.HtmlEncode((elem as RichTextBox).Xaml));
            xElemAsset.SetAttributeValue("postEncoded", true);
        }

        /// <summary>
        /// Writes the type-specific attributes, then the layout as fractions of the canvas, the
        /// inverse of AssignTextAssetProportionsFromXElement. For example, an ActualWidth of 200 on
        /// a 400-wide canvas is stored as 0.5.
        /// </summary>
        static private void AssignXElementFromTextAsset(FrameworkElement elem, XElement xElemAsset, Canvas parent, bool isFront)
        {
            if (elem is RichTextBox)
            {
                SaveTextAsset(xElemAsset, elem);
            }
            if (elem is ImageAsset)
            {
                SaveImageAsset(xElemAsset, elem);
            }
            else if (elem is MediaPlayer)
            {
                SaveVideoAsset(xElemAsset, elem);
            }

            xElemAsset.SetAttributeValue("left", Canvas.GetLeft(elem) / parent.Width);
            xElemAsset.SetAttributeValue("top", Canvas.GetTop(elem) / parent.Height);
            // ActualWidth and ActualHeight are rendered sizes, so a child that has not been laid
            // out yet stores 0.
            xElemAsset.SetAttributeValue("width", elem.ActualWidth / parent.Width);
            xElemAsset.SetAttributeValue("height", elem.ActualHeight / parent.Height);
        }

        /// <summary>
        /// Builds a transparent, borderless RichTextBox from a text asset. The data attribute is
        /// HTML-decoded when not blank. Without the post-encoded marker it is treated as plain
        /// lines, one paragraph each, and then measured. With the marker it is assigned as Xaml.
        /// </summary>
        static public FrameworkElement CreateTextAsset(XElement xElemAsset)
        {
            string data;

            // A missing data attribute throws here, outside the try block, so the caller gets the
            // exception.
            data = xElemAsset.Attribute("data").Value;
            if (!string.IsNullOrWhiteSpace(data))
            {
                data = HttpUtility.HtmlDecode(data);
            }

            RichTextBox elem = new RichTextBox();
            elem.BorderThickness = new Thickness(0);
            elem.Background = new SolidColorBrush(Colors.Transparent);

            try
            {
                XAttribute postEncodedAttr = xElemAsset.Attribute(CardAsset.POSTENCODED_NAME);
                if (postEncodedAttr == null)
                {
                    string[] lines = ProcessPreEncodedTextData(data);
                    RichTextBoxFromLines(elem, lines);
                    SealTextBox(xElemAsset, elem);
                }
                else if (!string.IsNullOrWhiteSpace(data))
                {
                    elem.Xaml = data;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return elem;
        }

        /// <summary>
        /// Measures the box at its stored width to record how tall it would be. For example, a
        /// width fraction of 0.5 gives 200, and a desired height of 61.574 is stored as 0.2 of
        /// CANVAS_H. The thumbnailHeight attribute must already exist, because SetValue is called
        /// on it directly.
        /// </summary>
        static private void SealTextBox(XElement xElemAsset, RichTextBox elem)
        {
            // These values are relative to the canvas as a whole.
            double width = double.Parse(xElemAsset.Attribute("width").Value) * CANVAS_W;
            elem.Width = width;

            // We need to parent our item to get at desired size, a temporary parent will do
            App.Instance.MainContent.ThumbnailStagingArea.Children.Add(elem);
            elem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = elem.DesiredSize;
            xElemAsset.Attribute("thumbnailHeight").SetValue(size.Height / Storage.CANVAS_H);
            // The box is detached after measuring because an element can have only one parent, and
            // it is added to a canvas or read for text later.
            App.Instance.MainContent.ThumbnailStagingArea.Children.Remove(elem);
        }

        /// <summary>
        /// Each line becomes its own Paragraph with one Run, including empty strings produced by
        /// the split.
        /// </summary>
        static private void RichTextBoxFromLines(RichTextBox richTextBox, string[] lines)
        {
            int ix = 0;

            while (ix < lines.Length)
            {
                String text = lines[ix];

                Run run = new Run();
                run.Text = text;
                Paragraph para = new Paragraph();
                para.Inlines.Add(run);
                richTextBox.Blocks.Add(para);

                ++ix;
            }
        }

        /// <summary>
        /// Turns the remaining &amp;lt; and &amp;gt; entities back into angle brackets, then splits
        /// on newlines.
        /// </summary>
        static private string[] ProcessPreEncodedTextData(string data)
        {
            string translated = data.Replace("&lt;", "<");
            translated = translated.Replace("&gt;", ">");
            if (!translated.EndsWith("\n"))
            {
                // The parser in question does not handle the final EOL of a list,
                // so we pad with an extra (doubling the vertical stride of the last entry)
                translated += "\n";
            }
            // Because of the padding, "a\nb" and "a\nb\n" both give "a", "b" and a final empty
            // line.
            return translated.Split('\n');
        }

        /// <summary>
        /// Both attributes are optional. A missing one reaches ImageAsset as null, and a present
        /// one is HTML-decoded to mirror SaveImageAsset.
        /// </summary>
        static private FrameworkElement CreateImageAsset(XElement xElemAsset)
        {
            string imageUrl = null;
            String file = null;

            var xAttr = xElemAsset.Attribute("file");
            if (xAttr != null)
            {
                file = HttpUtility.HtmlDecode(xAttr.Value);
            }
            xAttr = xElemAsset.Attribute("imageUrl");
            if (xAttr != null)
            {
                imageUrl = HttpUtility.HtmlDecode(xAttr.Value);
            }
            return new ImageAsset(imageUrl, file);
        }

        /// <summary>
        /// Writes only the non-null values, encoded. The element is freshly created by
        /// SaveCardFace, so an absent value leaves no attribute behind.
        /// </summary>
        static private void SaveImageAsset(XElement xElemAsset, FrameworkElement elem)
        {
            xElemAsset.SetAttributeValue(CardAsset.TYPE_NAME, CardAsset.IMAGE_TYPE_NAME);
            var ia = elem as ImageAsset;
            if (ia != null)
            {
                if (ia.ImageFile != null)
                {
                    xElemAsset.SetAttributeValue("file", HttpUtility.HtmlEncode(ia.ImageFile));
                }
                if (ia.ImageUrl != null)
                {
                    xElemAsset.SetAttributeValue("imageUrl", HttpUtility.HtmlEncode(ia.ImageUrl));
                }
            }
        }

        /// <summary>
        /// A relative source, such as clips/a.wmv, is passed to MediaPlayer as a string, and an
        /// absolute one as a Uri. The source attribute is required, and a string that is not a
        /// valid URI makes the Uri constructor throw.
        /// </summary>
        static private FrameworkElement CreateVideoAsset(XElement xElemAsset)
        {
            Uri uri = null;
            object src;
            string source;

            source = HttpUtility.HtmlDecode(xElemAsset.Attribute("source").Value);
            if (!(uri = new Uri(source, UriKind.RelativeOrAbsolute)).IsAbsoluteUri)
            {
                src = source;
            }
            else
            {
                src = uri;
            }

            return new MediaPlayer(src);
        }

        /// <summary>
        /// Saves the player's Source when set, otherwise the string held in its Tag.
        /// </summary>
        static private void SaveVideoAsset(XElement xElemAsset, FrameworkElement elem)
        {
            xElemAsset.SetAttributeValue(CardAsset.TYPE_NAME, CardAsset.VIDEO_TYPE_NAME);

            MediaPlayer mp = elem as MediaPlayer;

            string source;
            if (mp.Source == null)
            {
                source = (String) mp.Tag;
            }
            else
            {
                source = mp.Source.ToString();
            }
            xElemAsset.SetAttributeValue("source", HttpUtility.HtmlEncode(source));
        }
    }

}
