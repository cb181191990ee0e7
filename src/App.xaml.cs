using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Browser;

namespace USHistoryFlashcards
{
    public class App : Application
    {
        /// <summary>
        /// Storage locations: the library file and its folder, the import folder, and the folder of
        /// restore points in backup storage.
        /// </summary>
        public const string CONTENT_DIR = "data/";
        public const string DATA_FILENAME = CONTENT_DIR + "Content.xml";
        public const string DATA_DIR = "data";
        public const string IMPORT_DIR = "data";
        public const string RESTORE_APP_DIRECTORY = "Backups";

        private bool _contentLoaded;
        private Window _mainWindow;
        private MACAddressManager myInstance;

        private MacTest MacName;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this._application_Exit;
            this.UnhandledException += this._application_UnhandledException;

            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            //Load the xaml for the App
            System.Windows.Application.LoadComponent(this, new System.Uri("/USHistoryFlashcards;component/App.xaml", System.UriKind.Relative));
     

        }

        void myInstance_MacInitialized(object sender, EventArgs e)
        {

           
                MACAddressManager manager = (MACAddressManager)sender;
                
            
                MacName.ListBox.Items.Add(manager.MACAddress);
            

        }
      private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Out of browser, the main view is only chosen once the update check calls back; in
            // the browser, the app only ever shows an install or already-installed page.
            if ((Application.Current.IsRunningOutOfBrowser == true))
            {
                //Check for any updates if any exist download it
                _mainWindow = Application.Current.MainWindow;
                // The handler is attached before the async call so the completion cannot be
                // missed.
                Application.Current.CheckAndDownloadUpdateCompleted += Current_CheckAndDownloadUpdateCompleted;
                Application.Current.CheckAndDownloadUpdateAsync();
            }
            else
            {
                //Install your app for the first time being out of browser
                if (Application.Current.InstallState != InstallState.Installed)
                {
                    RootVisual = new InstallPage();
                    return;
                    
                }

                // Error! Trying to launch app from browser
                RootVisual = new AlreadyInstalled();
                return;
            }
            
          }

        /// <summary>
        /// Saves all modified items, optionally asking the user for confirmation first.
        /// </summary>
        public void Save(bool askConfirmation = true)
        {
            // Storage is checked twice: the dirty flag here also opens the confirmation prompt,
            // and it is saved again below even if nothing sits in ModifiedItemsContainer.
            if (HasDirtyCardGroups)
            {
                // Cancelling the prompt returns before anything is saved and before the dirty card
                // groups are cleared, so they stay marked as modified.
                if (askConfirmation && MessageBox.Show("Some items have been modified. Do you want to save now?", "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    return;
                foreach (ISerialization modified in ModifiedItemsContainer.Items)
                {
                    modified.Save();
                }
                // The container is cleared only after every item saved; if one Save throws, the
                // remaining items and the earlier ones stay queued.
                ModifiedItemsContainer.Items.Clear();

            }
            if (Storage.IsDirty)
                Storage.Save();
            // This runs even when nothing was dirty; it reads MainContent, which is null unless
            // the root visual is a MainPage.
            this.MainContent.StorageBrowser.ClearDirtyCardGroups();
        }

        private static bool HasDirtyCardGroups
        {
            get 
            {
                return Storage.IsDirty || ModifiedItemsContainer.Items.Count > 0;
            }
        }

        #region Update Checking/Auto-Installation Method
        /// <summary>
        /// Serves as a callback when the update check has completed.
        /// Closes the app if an update was downloaded or updating is not possible,
        /// loads the install view if the app lacks elevated permissions
        /// and loads the main view otherwise
        /// </summary>
        private void Current_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            bool canLoadMainView = true;

            //There is a respective update so lets restart which will apprpriately install and launch our application
            if (e.UpdateAvailable == true)
            {
             
                MessageBox.Show("A new update has been found, close now to update to the latest version");
                canLoadMainView = false;
            }
            //There was an error trying to update so lets alert the user
            else if (e.Error != null)
            {
               
                // Only this error type blocks the main view; any other update error falls through
                // and the app opens as normal.
                if ((e.Error is PlatformNotSupportedException == true))
                {
                    MessageBox.Show("We cannot programmatically request disk space at this time. An up to date version of this flashcard is available and you'll need to manually update by uninstalling and reinstall the app. If this issue persists please contact support@history-flashcards.example");
                    canLoadMainView = false;
                }
            }

            if (canLoadMainView == false)
            {
                // Both a found update and a platform error close the window; the new version takes
                // effect on the next launch.
                this.MainWindow.Close();
                return;
            }

            // An installed copy lacking elevated permissions gets the install page instead of the
            // main view.
            if (!Application.Current.HasElevatedPermissions)
            {
                RootVisual = new InstallPage();
                return;
            }

            //There is a working version of application so lets load the main view
            // The size stored when the window last closed is applied as the main view opens.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("Width") && IsolatedStorageSettings.ApplicationSettings.Contains("Height"))
            {
                _mainWindow.Width = (double)IsolatedStorageSettings.ApplicationSettings["Width"];
                _mainWindow.Height = (double)IsolatedStorageSettings.ApplicationSettings["Height"];
            }
            RootVisual = new MainPage();
            // The closing handler is attached only once MainPage is the root, so the earlier close
            // for an update is never intercepted by the save prompt.
            _mainWindow.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(_mainWindow_Closing);
        }
        
       

        #endregion



        public static App Instance { get { return (App)Application.Current; } }
  public MainPage MainPage
        {
            get
            {                                              
                // Null while the root visual is an install page rather than MainPage.
                return this.RootVisual as MainPage;
            }
        }

        public MainContent MainContent
        {          
            get
            {                
                MainPage page = this.RootVisual as MainPage;
                if (page == null) return null;
                return page.MainContent;               
            }
        }

        private bool isShuttingDown;
        public bool IsShuttingDown
        {
            get { return this.isShuttingDown; }
            set { this.isShuttingDown = value; }
        }

        public void Shutdown()
        {
            // The flag is set before Close so the closing handler lets the window close without
            // prompting again.
            this.IsShuttingDown = true;
            this.MainWindow.Close();
        }

        public void SaveAndShutdown()
        {
            // Saving without confirmation first clears the dirty state, then Shutdown skips the
            // exit prompts.
            this.Save(false);
            this.Shutdown();
        }

        private void _mainWindow_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            try
            {
                // Window size is stored on every close attempt, including ones cancelled below;
                // storage failures are swallowed so closing still proceeds.
                IsolatedStorageSettings.ApplicationSettings["Width"] = Application.Current.MainWindow.Width;
                IsolatedStorageSettings.ApplicationSettings["Height"] = Application.Current.MainWindow.Height;
            }
            catch { }

            if (this.IsShuttingDown)
                return;

            // With nothing to save, closing is only held back while something is playing, to
            // confirm the exit.
            if (!HasDirtyCardGroups)
            {
                if (this.MainContent.IsPlaying)
                {
                    e.Cancel = true;
                    new ExitConfirmation().Show();
                }
                return;
            }
            // Closing is cancelled and left to the save confirmation window to finish the exit.
            e.Cancel = true;
            ChildWindow childWindow = new ExitSaveConfirmation();
            childWindow.Show();
        }

        /// <summary>
        /// Method called when the application is closing
        /// </summary>
        private void _application_Exit(object sender, EventArgs e){  }

        /// <summary>
        /// Method called whenever the app happens to get an unhandled exception thrown
        /// marks it as handled and reports it to the hosting browser
        /// </summary>
        private void _application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the app running in every case, with or without a
            // debugger.
            e.Handled = true;
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // Reporting is deferred to the dispatcher so it runs after the current exception
                // handling unwinds.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes and CRLF are replaced so the message stays inside the JavaScript
                // string literal passed to Eval.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                // Any failure while reporting is ignored so error reporting cannot raise a second
                // unhandled exception.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\")");
            }
            catch (Exception)
            { }
        }
    }
}
