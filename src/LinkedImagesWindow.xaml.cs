/*
 * Shows a child window that either downloads the assets in Storage.UnloadedLinkedImageAssets into
 * local storage or removes the stored copies of the assets in Storage.LoadedLinkedImageAssets,
 * each job on its own BackgroundWorker with its own progress panel. The loader worker walks the
 * asset list, starts one WebClient read per asset that has a URL, and sleeps until the completed
 * handler clears isImageDownloading. That handler asks for storage space, writes the bytes to a
 * file named by a new GUID and records the GUID in the asset's SRC attribute. Status changes reach
 * the UI thread through ReportProgress, and the worker spins until the ProgressChanged handler
 * clears a busy flag, so the two sides take turns over the shared counters and flags. The remover
 * uses the same handshake for each asset before dropping its SRC attribute, saving and deleting
 * the file, and closing the window cancels whatever is still running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Browser;

namespace USHistoryFlashcards
{
    public partial class LinkedImagesWindow : ChildWindow
    {
        /// <summary>
        /// These values travel as the UserState of loader progress reports; all but
        /// DOWNLOAD_PROGRESS are posted through BackgroundWorker_ReportStatus and wait for the UI
        /// thread.
        /// </summary>
        enum Status
        {
            IMAGE_LOADED,
            DOWNLOAD_PROGRESS,
            IMAGE_ERROR,
            REQUEST_SPACE
        }

        StorageSystem storage;
        BackgroundWorker linkedImageLoader;
        WebClient imageDownloadManager;
        List<XElement> linkedImageAssets;
        XElement currentLinkedImagesAsset;
        /// <summary>
        /// numLinkedImagesLoaded rises when an image starts, because IMAGE_LOADED is posted before
        /// each download, so it counts images attempted; successes are that count minus
        /// numLinkedImagesFailedToLoad.
        /// </summary>
        int numLinkedImagesLoaded, numLinkedImagesToLoad, numLinkedImagesFailedToLoad;
        /// <summary>
        /// Length of the stream just downloaded, which is the amount REQUEST_SPACE asks the storage
        /// for.
        /// </summary>
        long linkedImagesSizeInBytes;
        /// <summary>
        /// Starts true on each reset; once a space request is refused, the loader loop stops after
        /// the current image.
        /// </summary>
        bool isFreeSpaceGranted;
        /// <summary>
        /// Set by the worker before each OpenReadAsync and cleared only at the end of the completed
        /// handler, which makes the worker take the images one at a time.
        /// </summary>
        bool isImageDownloading;
        bool isWorkerBusy;

        BackgroundWorker linkedImageRemover;
        List<XElement> loadedLinkedImageAssets;
        XElement currentLoadedImageAsset;
        int numLinkedImagesLoadedAtStart, numLinkedImagesUnloaded;
        /// <summary>
        /// Same handshake as isWorkerBusy, for the remover: set before each report and cleared by
        /// the UI handler after it has drawn the count.
        /// </summary>
        bool isRemovalReportPending;

        public LinkedImagesWindow()
        {
            // Must run first, because both reset methods called below write to the named controls.
            InitializeComponent();

            storage = Storage.MainStorage;

            // The lists must exist before the set-up calls, because each reset method clears its
            // list.
            linkedImageAssets = new List<XElement>();
            loadedLinkedImageAssets = new List<XElement>();
            linkedImageLoader = new BackgroundWorker();
            linkedImageRemover = new BackgroundWorker();
            imageDownloadManager = new WebClient();

            SetUpLinkedImageLoader();
            SetUpLinkedImageRemover();

            // Closing the window, including through the OK or Cancel button, cancels any busy
            // worker or download.
            this.Closing += new EventHandler<CancelEventArgs>(LinkedImagesWindow_CancelLoading);
        }

        /// <summary>
        /// The workers check CancellationPending only after finishing their current asset, so a
        /// cancel takes effect between assets.
        /// </summary>
        void LinkedImagesWindow_CancelLoading(object sender, CancelEventArgs e)
        {
            if (imageDownloadManager.IsBusy)
                imageDownloadManager.CancelAsync();

            if (linkedImageLoader.IsBusy)
                linkedImageLoader.CancelAsync();

            if (linkedImageRemover.IsBusy)
                linkedImageRemover.CancelAsync();
        }

        public void LoadLinkedImages()
        {
            // The reset clears whatever list the field holds, so it runs before the new list is
            // taken.
            ResetLoadingState();

            linkedImageAssets = Storage.UnloadedLinkedImageAssets;

            numLinkedImagesToLoad = linkedImageAssets.Count;

            // OK stays disabled until FinishLoading enables it.
            OKButton.IsEnabled = false;

            Show();

            linkedImageLoader.RunWorkerAsync();
        }

        void SetUpLinkedImageLoader()
        {
            ResetLoadingState();

            linkedImageLoader.WorkerReportsProgress = true;
            linkedImageLoader.WorkerSupportsCancellation = true;
            // Handlers are attached once here; LoadLinkedImages only resets state and reruns the
            // worker.
            linkedImageLoader.DoWork += new DoWorkEventHandler(BackgroundWorker_LinkedImageLoading);
            linkedImageLoader.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ReportImageDownloadProgress);
            linkedImageLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FinishLoading);
        }

        void ResetLoadingState()
        {
            numLinkedImagesLoaded = 0;
            numLinkedImagesToLoad = 0;
            numLinkedImagesFailedToLoad = 0;
            linkedImagesSizeInBytes = 0;
            // True at the start, so the loop runs until a space request is actually refused.
            isFreeSpaceGranted = true;
            isImageDownloading = false;
            isWorkerBusy = false;

            currentLinkedImagesAsset = null;

            linkedImageAssets.Clear();
            // Shows the loader panel and hides the unloader one; ResetUnloadingState does the
            // reverse, so whichever reset ran last decides which panel is visible.
            LoaderStatus.Visibility = Visibility.Visible;
            LoaderTotalProgressBar.Value = 0;
            LoaderImageProgressBar.Value = 0;
            LoaderImageProgressBar.IsIndeterminate = false;
            ProgressMessage.Text = Language.instance.DownloadingImages;
            UnloaderStatus.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Blocks the worker until the UI-thread ProgressChanged handler has processed this status
        /// and cleared isWorkerBusy. The worker therefore never moves on before the UI thread has
        /// acted on the status, and REQUEST_SPACE sets isFreeSpaceGranted before the worker
        /// reads it.
        /// </summary>
        void BackgroundWorker_ReportStatus(Status status)
        {
            // The flag is set before posting; set afterwards, the UI handler could clear it first
            // and the loop below would then never end.
            isWorkerBusy = true;

            linkedImageLoader.ReportProgress(0, status);

            while (isWorkerBusy)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Every Status case that BackgroundWorker_ReportStatus posts clears
        /// isWorkerBusy at the end, which releases a worker waiting there.
        /// </summary>
        void BackgroundWorker_ReportImageDownloadProgress(object sender, ProgressChangedEventArgs e)
        {
            // The cast gives null for any UserState that is not a boxed Status, and that case
            // returns below without touching isWorkerBusy.
            Status? status = e.UserState as Status?;

            if (status != null)
            {
                switch (status.Value)
                {
                    case Status.IMAGE_LOADED:
                        numLinkedImagesLoaded++;
                        // Integer arithmetic on images started: with 3 to load the bar reads 33,
                        // 66, then 100. numLinkedImagesToLoad is never zero here, since an empty
                        // list posts no IMAGE_LOADED.
                        LoaderTotalProgressBar.Value = 100 * numLinkedImagesLoaded / numLinkedImagesToLoad;
                        LoaderImageProgressBar.Value = 0;
                        // Stays indeterminate until the web client's first progress report for the
                        // new image.
                        LoaderImageProgressBar.IsIndeterminate = true;
                        LoaderStatusText.Text = Language.instance.ImageDownloadingNumberOutOfNumPartString + numLinkedImagesLoaded + Language.instance.ImageDownloadingOutOfPartString + numLinkedImagesToLoad + Language.instance.ImageDownloadingNumberOutOfNumCompletedPartString;
                        break;
                    case Status.DOWNLOAD_PROGRESS:
                        LoaderImageProgressBar.Value = e.ProgressPercentage;
                        LoaderImageProgressBar.IsIndeterminate = false;
                        // Posted by the web client, not by BackgroundWorker_ReportStatus, so a
                        // queued report must not release a worker waiting on another status.
                        return;
                    case Status.IMAGE_ERROR:
                        numLinkedImagesFailedToLoad++;
                        break;
                    case Status.REQUEST_SPACE:
                        // The result is stored before isWorkerBusy clears below, so the code
                        // waiting in BackgroundWorker_ReportStatus sees it when it resumes.
                        isFreeSpaceGranted = storage.RequestFreeSpace(linkedImagesSizeInBytes);
                        break;
                }
            }
            else
            {
                return;
            }

            isWorkerBusy = false;
        }

        void BackgroundWorker_LinkedImageLoading(object sender, DoWorkEventArgs e)
        {
            // A null Result means success to FinishLoading; an exception stored here is shown
            // there.
            e.Result = null;

            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                foreach (XElement imageAsset in linkedImageAssets)
                {
                    // Posted before the URL check, so assets without a URL still count as loaded
                    // and advance the bar.
                    BackgroundWorker_ReportStatus(Status.IMAGE_LOADED);

                    XAttribute url = imageAsset.Attribute(StorageSystem.URL);

                    if (url != null)
                    {
                        string urlValue = HttpUtility.HtmlDecode(url.Value);

                        // Both handlers are removed again inside the completed handler, so adding
                        // them per image keeps one subscription per download.
                        imageDownloadManager.OpenReadCompleted += new OpenReadCompletedEventHandler(ImageDownloadManager_OpenReadCompleted);
                        imageDownloadManager.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ImageDownloadManager_OpenReadProgressChanged);
                        currentLinkedImagesAsset = imageAsset;

                        isImageDownloading = true;

                        imageDownloadManager.OpenReadAsync(new Uri(urlValue, UriKind.RelativeOrAbsolute));

                        // Waits until the completed handler has written the file and posted its
                        // statuses; currentLinkedImagesAsset must not be overwritten by the next
                        // asset before then.
                        while (isImageDownloading)
                        {
                            Thread.Sleep(1);
                        }
                    }

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // A refused space request ends the loop early without setting Cancel or
                    // Result; the IMAGE_ERROR already posted makes FinishLoading report errors.
                    if (!isFreeSpaceGranted)
                        return;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining images, and the IMAGE_ERROR below counts it as
                // one failure.
                e.Result = ex;

                BackgroundWorker_ReportStatus(Status.IMAGE_ERROR);
            }
        }

        void ImageDownloadManager_OpenReadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwards the current image's percentage as a DOWNLOAD_PROGRESS report; the UI
            // handler moves the per-image bar and leaves isWorkerBusy alone.
            linkedImageLoader.ReportProgress(e.ProgressPercentage, Status.DOWNLOAD_PROGRESS);
        }

        void ImageDownloadManager_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            WebClient client = sender as WebClient;
            // Removes both handlers so the next image can add them again without running them
            // twice.
            client.OpenReadCompleted -= new OpenReadCompletedEventHandler(ImageDownloadManager_OpenReadCompleted);
            client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(ImageDownloadManager_OpenReadProgressChanged);

            if (e.Error == null)
            {
                using (Stream stream = e.Result)
                {
                    // A new GUID gives each download its own file name, and the same GUID is later
                    // stored in the SRC attribute.
                    string guid = Guid.NewGuid().ToString();
                    string filepath = Path.Combine(Storage.INTERNAL_STORAGE_PATH, guid);

                    storage.CreateDirectory(Storage.INTERNAL_STORAGE_PATH);

                    try
                    {
                        // The stream length is what the storage is asked to grant before any byte
                        // is written.
                        linkedImagesSizeInBytes = stream.Length;

                        BackgroundWorker_ReportStatus(Status.REQUEST_SPACE);

                        if (isFreeSpaceGranted)
                        {
                            using (Stream outStream = storage.OpenFileForWriting(filepath))
                            {
                                StorageSystem.CopyStreams(stream, outStream);
                            }

                            // SRC is set and saved only after the copy has finished.
                            currentLinkedImagesAsset.SetAttributeValue(StorageSystem.SRC, guid);

                            Storage.Save();
                        }
                        else
                        {
                            BackgroundWorker_ReportStatus(Status.IMAGE_ERROR);
                        }
                    }
                    catch
                    {
                        // Any failure in the space request, copy or save deletes the file at this
                        // path and counts one failed image.
                        storage.DeleteFile(filepath);
                        BackgroundWorker_ReportStatus(Status.IMAGE_ERROR);
                    }
                }
            }
            else
            {
                BackgroundWorker_ReportStatus(Status.IMAGE_ERROR);
            }

            // Cleared last, after every status has been handled, so the worker resumes only once
            // this image is finished one way or the other.
            isImageDownloading = false;
        }

        void FinishLoading(object sender, RunWorkerCompletedEventArgs e)
        {
            LoaderImageProgressBar.IsIndeterminate = false;
            LoaderTotalProgressBar.Value = 100;
            LoaderImageProgressBar.Value = 100;
            if (numLinkedImagesFailedToLoad > 0)
            {
                ProgressMessage.Text += Language.instance.CompletedDownloadingImages;
                // With 5 to load and 2 failures the appended text reads " Done. (Succeeded: 3) 5
                // images in all; completed with errors."
                ProgressMessage.Text += Language.instance.CompletedDownloadingImageSuccessesPartString + (numLinkedImagesLoaded - numLinkedImagesFailedToLoad) + Language.instance.ImageDownloadingNumberOutOfNumCompletedPartString + numLinkedImagesToLoad + Language.instance.CompletedWithErrors;
            }
            else
            {
                ProgressMessage.Text += Language.instance.CompletedDownloadingImagesSuccessfully;
            }

            // Result is read only for runs that were not cancelled, since
            // RunWorkerCompletedEventArgs throws when Result is read after a cancellation.
            if (!e.Cancelled)
            {
                Exception result = e.Result as Exception;

                if (result != null)
                {
                    MessageBox.Show(result.Message);
                }
            }

            // The storage browser is rebuilt so it reflects the changed SRC attributes and files.
            App.Instance.MainContent.StorageBrowser.Unload();
            App.Instance.MainContent.StorageBrowser.Load();
            OKButton.IsEnabled = true;
        }

        void SetUpLinkedImageRemover()
        {
            ResetUnloadingState();

            linkedImageRemover.WorkerReportsProgress = true;
            linkedImageRemover.WorkerSupportsCancellation = true;
            linkedImageRemover.DoWork += new DoWorkEventHandler(BackgroundWorker_LinkedImageRemoving);
            linkedImageRemover.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_TrackRemovalProgress);
            // Attached once; UnloadLinkedImages only resets state and reruns the worker.
            linkedImageRemover.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FinishUnloading);
        }

        void ResetUnloadingState()
        {
            numLinkedImagesLoadedAtStart = 0;
            isRemovalReportPending = false;
            numLinkedImagesUnloaded = 0;

            currentLoadedImageAsset = null;

            loadedLinkedImageAssets.Clear();
            // Replaces the message, so the text FinishUnloading appends follows the removal
            // message.
            ProgressMessage.Text = Language.instance.RemovingImages;
            LoaderStatus.Visibility = Visibility.Collapsed;

            UnloaderStatus.Visibility = Visibility.Visible;
            UnloaderProgressBar.Value = 0;
        }

        void BackgroundWorker_TrackRemovalProgress(object sender, ProgressChangedEventArgs e)
        {
            // Reads the counter the worker incremented before posting; the worker is waiting, so
            // the value cannot change mid-read.
            UnloaderStatusText.Text = Language.instance.ImageRemovingNumberOutOfNumPartString + numLinkedImagesUnloaded.ToString() + Language.instance.ImageDownloadingOutOfPartString + numLinkedImagesLoadedAtStart.ToString() + Language.instance.ImageRemovingNumberOutOfNumCompletedPartString;
            // With 4 loaded at start the bar reads 25, 50, 75, 100, each shown before that asset
            // is removed.
            UnloaderProgressBar.Value = 100 * numLinkedImagesUnloaded / numLinkedImagesLoadedAtStart;

            // Releases the worker waiting in BackgroundWorker_LinkedImageRemoving.
            isRemovalReportPending = false;
        }

        void FinishUnloading(object sender, RunWorkerCompletedEventArgs e)
        {
            UnloaderProgressBar.Value = 100;
            ProgressMessage.Text += Language.instance.CompletedRemovingImages;

            if (!e.Cancelled)
            {
                Exception result = e.Result as Exception;

                if (result != null)
                {
                    MessageBox.Show(result.Message);
                }
            }

            App.Instance.MainContent.StorageBrowser.Unload();
            App.Instance.MainContent.StorageBrowser.Load();
            OKButton.IsEnabled = true;
        }

        void BackgroundWorker_LinkedImageRemoving(object sender, DoWorkEventArgs e)
        {
            e.Result = null;

            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                foreach (XElement imageAsset in loadedLinkedImageAssets)
                {
                    currentLoadedImageAsset = imageAsset;
                    numLinkedImagesUnloaded++;
                    // Set before posting, for the same reason as in BackgroundWorker_ReportStatus.
                    isRemovalReportPending = true;
                    worker.ReportProgress(0);

                    while (isRemovalReportPending)
                    {
                        Thread.Sleep(1);
                    }

                    // Assets without a SRC attribute are counted but otherwise left alone.
                    XAttribute src = imageAsset.Attribute(StorageSystem.SRC);

                    if (src != null)
                    {
                        string srcValue = src.Value;
                        string filepath = Path.Combine(Storage.INTERNAL_STORAGE_PATH, srcValue);

                        // The attribute is removed and the document saved before the file is
                        // deleted, so the saved data no longer names the file when it goes.
                        src.Remove();

                        Storage.Save();
                        storage.DeleteFile(filepath);
                    }

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining assets; FinishUnloading shows its message
                // unless the run was cancelled.
                e.Result = ex;
            }
        }

        void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the ChildWindow, which raises Closing and cancels any
            // remaining work.
            DialogResult = true;
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public void UnloadLinkedImages()
        {
            ResetUnloadingState();

            // Taken after the reset, which clears the list the field held before.
            this.loadedLinkedImageAssets = Storage.LoadedLinkedImageAssets;
            this.numLinkedImagesLoadedAtStart = this.loadedLinkedImageAssets.Count;

            // OK stays disabled until FinishUnloading enables it.
            this.OKButton.IsEnabled = false;

            this.Show();
            this.linkedImageRemover.RunWorkerAsync();
        }

        /// <summary>
        /// The window's texts. Declared inside the window so that the name Language reaches this
        /// class rather than the inherited FrameworkElement.Language property.
        /// </summary>
        new class Language
        {
            /// <summary>
            /// Single shared instance through which all texts are read.
            /// </summary>
            public static readonly Language instance = new Language();

            public string DownloadingImages = "Downloading linked images...";
            /// <summary>
            /// Pieces are joined with counts, for example "Downloading images (2 of 5) ".
            /// </summary>
            public string ImageDownloadingNumberOutOfNumPartString = "Downloading images (";
            public string ImageDownloadingOutOfPartString = " of ";
            public string ImageDownloadingNumberOutOfNumCompletedPartString = ") ";
            public string CompletedDownloadingImages = " Done.";
            public string CompletedDownloadingImageSuccessesPartString = " (Succeeded: ";
            public string CompletedWithErrors = " images in all; completed with errors.";
            public string CompletedDownloadingImagesSuccessfully = " Done: every linked image was downloaded.";
            public string RemovingImages = "Removing the stored copies of linked images...";
            /// <summary>
            /// The removal line reuses the download " of " piece, giving for example "Removing
            /// images (1 of 4)".
            /// </summary>
            public string ImageRemovingNumberOutOfNumPartString = "Removing images (";
            public string ImageRemovingNumberOutOfNumCompletedPartString = ")";
            public string CompletedRemovingImages = " Done.";
        }
    }
}
