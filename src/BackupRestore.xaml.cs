using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace USHistoryFlashcards
{
	public class BackupRestore : ChildWindow
	{
		#region Private Fields

		internal Grid LayoutRoot;
		internal Button CancelButton;
		internal Button OKButton;
		internal ProgressBar progressBar;
		private bool _contentLoaded;

		#endregion

		#region Public Events

		public event EventHandler<BackupRestoreArgs> Done;

		#endregion

		#region Constructors

		public BackupRestore()
		{
			InitializeComponent();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Derived classes may override this to act before or instead of raising Done.
		/// </summary>
		protected virtual void OnDone(BackupRestoreArgs e)
		{
			if(Done != null)
			{
				Done(this, e);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns the library file size plus the sizes of all files directly inside the data
		/// folder under parentPath; subfolders of the data folder are not counted. The library
		/// file lies in the data folder, so it is counted twice, which only asks for more space.
		/// Example: a 40,000-byte library file and one 5,000-byte image give 85,000.
		/// </summary>
		private static long CalculateLibrarySize(StorageSystem storage, string parentPath)
		{
			long size = storage.GetFileSize(Path.Combine(parentPath, App.DATA_FILENAME));
			string dataDirectory = Path.Combine(parentPath, App.DATA_DIR);
			if(storage.DirectoryExists(dataDirectory))
			{
				foreach(string filename in storage.GetFileNames(dataDirectory))
				{
					size += storage.GetFileSize(Path.Combine(dataDirectory, filename));
				}
			}
			return size;
		}

		private static void Error(Exception ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the child window.
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion

		#region Public Methods

		public bool Backup()
		{
			bool result = false;
			try
			{
				// Free space is requested for the library file plus every file of the data folder
				// before any work starts; if the request is refused, nothing is copied and false is
				// returned.
				long size = CalculateLibrarySize(Storage.MainStorage, "");
				if(Storage.BackupStorage.RequestFreeSpace(size))
				{
					Title = "Backing up...";
					progressBar.Minimum = 0;
					progressBar.Maximum = Storage.MainStorage.GetFileNames(App.DATA_DIR).Count();
					progressBar.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(backupWorker_DoWork);
					worker.ProgressChanged += new ProgressChangedEventHandler(backupWorker_ProgressChanged);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backupWorker_RunWorkerCompleted);
					// Copying runs on a background thread so the progress bar can repaint;
					// progress and completion callbacks come back to the thread that started the
					// worker.
					worker.RunWorkerAsync();
					result = true;
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
			return result;
		}

		private void backupWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Each report adds one rather than reading the reported value, which keeps the bar in
			// step with the worker as long as every report follows exactly one copied file.
			progressBar.Value++;
		}

		private void backupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// DoWork stores any caught exception in Result instead of letting it escape, so a
			// non-null Result here always means the copy failed; the dialog still closes and Done
			// reports the failure.
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.BackupEvent, e.Result == null));
		}

		private void backupWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			worker = (BackgroundWorker)sender;
			e.Result = null;
			try
			{
				string backupsPath = App.RESTORE_APP_DIRECTORY;
				Storage.BackupStorage.CreateDirectory(backupsPath);
				// The backup point folder is named by the current tick count; Restore and Delete
				// rebuild the same name from the DateTime they are given, so only a value carrying
				// identical ticks finds this backup.
				string pointPath = Path.Combine(backupsPath, DateTime.Now.Ticks.ToString());
				Storage.BackupStorage.CreateDirectory(pointPath);
				string dataBackupPath = Path.Combine(pointPath, App.DATA_DIR);
				Storage.BackupStorage.CreateDirectory(dataBackupPath);
				Storage.BackupStorage.CopyFrom(Storage.MainStorage, App.DATA_FILENAME, Path.Combine(pointPath, App.DATA_FILENAME));
				// The data folder holds the library file (copied again here) and the imported
				// images, so the point keeps both.
				foreach(string filename in Storage.MainStorage.GetFileNames(App.DATA_DIR))
				{
					Storage.BackupStorage.CopyFrom(Storage.MainStorage, Path.Combine(App.DATA_DIR, filename), Path.Combine(dataBackupPath, filename));
					// Progress is counted per data folder file only; the library file copy above
					// does not advance the bar, so Maximum equals the data folder's file count.
					worker.ReportProgress(++done);
				}
			}
			catch(Exception ex)
			{
				e.Result = ex;
				return;
			}
		}

		/// <summary>
		/// A null point does nothing and returns false; true only means the restore was started,
		/// not that it finished.
		/// </summary>
		public bool Restore(DateTime? point)
		{
			bool result = false;
			try
			{
				if(point != null)
				{
					string pointPath = Path.Combine(App.RESTORE_APP_DIRECTORY, point.Value.Ticks.ToString());
					string dataPath = Path.Combine(pointPath, App.DATA_DIR);
					long size = CalculateLibrarySize(Storage.BackupStorage, pointPath);
					// Main storage is asked for a total size equal to the backup's contents,
					// because the restore replaces what is there instead of adding to it.
					if(Storage.MainStorage.RequestTotalSpace(size))
					{
						Title = "Restoring...";
						progressBar.Minimum = 0;
						progressBar.Maximum = Storage.BackupStorage.GetFileNames(dataPath).Count();
						progressBar.Value = 0;
						BackgroundWorker worker = new BackgroundWorker();
						worker.WorkerReportsProgress = true;
						worker.DoWork += new DoWorkEventHandler(restoreWorker_DoWork);
						worker.ProgressChanged += new ProgressChangedEventHandler(restoreWorker_ProgressChanged);
						worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(restoreWorker_RunWorkerCompleted);
						// The point is passed as the worker argument so the background thread
						// rebuilds the same folder name without touching this dialog's state.
						worker.RunWorkerAsync(point);
						result = true;
					}
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
			return result;
		}

		private void restoreWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar.Value++;
		}

		private void restoreWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreEvent, e.Result == null));
		}

		private void restoreWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				DateTime? point = (DateTime?)e.Argument;
				string pointPath = Path.Combine(App.RESTORE_APP_DIRECTORY, point.Value.Ticks.ToString());
				string dataPath = Path.Combine(pointPath, App.DATA_DIR);
				// The live library file and data folder are deleted before anything is copied
				// back, so a failure partway through leaves main storage with only the files
				// copied so far.
				Storage.MainStorage.DeleteFile(App.DATA_FILENAME);
				Storage.MainStorage.DeleteDirectory(App.DATA_DIR);
				Storage.MainStorage.CreateDirectory(App.DATA_DIR);
				foreach(string filename in Storage.BackupStorage.GetFileNames(dataPath))
				{
					Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(dataPath, filename), Path.Combine(App.DATA_DIR, filename));
					worker.ReportProgress(++done);
				}
				Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(pointPath, App.DATA_FILENAME), App.DATA_FILENAME);
			}
			catch(Exception ex)
			{
				e.Result = ex;
			}
		}

		/// <summary>
		/// Deletes one backup point: the data folder's files first, one progress step each, then the
		/// point folder itself. No space request is needed because nothing is written.
		/// </summary>
		public bool Delete(DateTime? point)
		{
			bool result = false;
			try
			{
				if(point != null)
				{
					string pointPath = Path.Combine(App.RESTORE_APP_DIRECTORY, point.Value.Ticks.ToString());
					string dataPath = Path.Combine(pointPath, App.DATA_DIR);
					Title = "Deleting...";
					progressBar.Minimum = 0;
					progressBar.Maximum = Storage.BackupStorage.GetFileNames(dataPath).Count();
					progressBar.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(deleteWorker_DoWork);
					worker.ProgressChanged += new ProgressChangedEventHandler(deleteWorker_ProgressChanged);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deleteWorker_RunWorkerCompleted);
					worker.RunWorkerAsync(point);
					result = true;
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
			return result;
		}

		private void deleteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar.Value++;
		}

		private void deleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.DeleteEvent, e.Result == null));
		}

		private void deleteWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				DateTime? point = (DateTime?)e.Argument;
				string pointPath = Path.Combine(App.RESTORE_APP_DIRECTORY, point.Value.Ticks.ToString());
				string dataPath = Path.Combine(pointPath, App.DATA_DIR);
				foreach(string filename in Storage.BackupStorage.GetFileNames(dataPath))
				{
					Storage.BackupStorage.DeleteFile(Path.Combine(dataPath, filename));
					worker.ReportProgress(++done);
				}
				Storage.BackupStorage.DeleteDirectory(pointPath);
			}
			catch(Exception ex)
			{
				e.Result = ex;
			}
		}

		/// <summary>
		/// Unlike Backup, Restore and Delete, this method shows the dialog itself and returns
		/// nothing; a refused space request or an exception leaves the dialog unshown and raises
		/// Done with false at once.
		/// </summary>
		public void ImportIsolatedStorage()
		{
			bool result = false;
			try
			{
				long size = CalculateLibrarySize(StorageSystemLocal.Instance, "");
				if(StorageSystemIsolated.Instance.RequestTotalSpace(size))
				{
					Title = "Importing...";
					progressBar.Minimum = 0;
					progressBar.Maximum = StorageSystemLocal.Instance.GetFileNames(App.DATA_DIR).Count();
					progressBar.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(importWorker_DoWork);
					worker.ProgressChanged += new ProgressChangedEventHandler(importWorker_ProgressChanged);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(importWorker_RunWorkerCompleted);
					worker.RunWorkerAsync();
					Show();
					result = true;
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
			if(!result)
			{
				OnDone(new BackupRestoreArgs(BackupRestoreArgs.ImportEvent, false));
			}
		}

		private void importWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar.Value++;
		}

		private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.ImportEvent, e.Result == null));
		}

		private void importWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				StorageSystem from = StorageSystemLocal.Instance;
				StorageSystem to = StorageSystemIsolated.Instance;
				// The target is cleared first so files left over from earlier runs are not mixed
				// with the imported set; the library file is copied last, after the data files.
				to.DeleteFile(App.DATA_FILENAME);
				to.DeleteDirectory(App.DATA_DIR);
				// A source without a data folder is allowed: the target then has no data folder
				// either, and as the library file lies in that folder nothing is copied.
				if(from.DirectoryExists(App.DATA_DIR))
				{
					to.CreateDirectory(App.DATA_DIR);
					foreach(string filename in from.GetFileNames(App.DATA_DIR))
					{
						to.CopyFrom(from, Path.Combine(App.DATA_DIR, filename), Path.Combine(App.DATA_DIR, filename));
						worker.ReportProgress(++done);
					}
				}
				to.CopyFrom(from, App.DATA_FILENAME, App.DATA_FILENAME);
			}
			catch(Exception ex)
			{
				e.Result = ex;
			}
		}

		public void ExportIsolatedStorage()
		{
			try
			{
				long size = CalculateLibrarySize(StorageSystemIsolated.Instance, "");
				if(StorageSystemLocal.Instance.RequestTotalSpace(size))
				{
					Title = "Exporting...";
					progressBar.Minimum = 0;
					progressBar.Maximum = StorageSystemIsolated.Instance.GetFileNames(App.DATA_DIR).Count();
					progressBar.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(exportWorker_DoWork);
					worker.ProgressChanged += new ProgressChangedEventHandler(exportWorker_ProgressChanged);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(exportWorker_RunWorkerCompleted);
					worker.RunWorkerAsync();
					Show();
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
		}

		private void exportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar.Value++;
		}

		private void exportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.ExportEvent, e.Result == null));
		}

		private void exportWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				StorageSystem from = StorageSystemIsolated.Instance;
				StorageSystem to = StorageSystemLocal.Instance;
				to.DeleteFile(App.DATA_FILENAME);
				to.DeleteDirectory(App.DATA_DIR);
				if(from.DirectoryExists(App.DATA_DIR))
				{
					to.CreateDirectory(App.DATA_DIR);
					foreach(string filename in from.GetFileNames(App.DATA_DIR))
					{
						to.CopyFrom(from, Path.Combine(App.DATA_DIR, filename), Path.Combine(App.DATA_DIR, filename));
						worker.ReportProgress(++done);
					}
				}
				to.CopyFrom(from, App.DATA_FILENAME, App.DATA_FILENAME);
			}
			catch(Exception ex)
			{
				e.Result = ex;
				return;
			}
		}

		[DebuggerNonUserCode()]
		public void InitializeComponent()
		{
			if(_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/USHistoryFlashcards;component/BackupRestore.xaml", UriKind.Relative));
			LayoutRoot = (Grid)FindName("LayoutRoot");
			CancelButton = (Button)FindName("CancelButton");
			OKButton = (Button)FindName("OKButton");
			progressBar = (ProgressBar)FindName("progressBar");
		}

		#endregion
	}
}
