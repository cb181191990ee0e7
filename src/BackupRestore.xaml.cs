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
		internal ProgressBar progressBar1;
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
		private static long CalculateHistorySize(StorageSystem storage, string parentPath)
		{
			long size = storage.GetFileSize(Path.Combine(parentPath, App.DATA_FILENAME));
			string historyDirectory = Path.Combine(parentPath, App.DATA_DIR);
			if(storage.DirectoryExists(historyDirectory))
			{
				foreach(string filename in storage.GetFileNames(historyDirectory))
				{
					size += storage.GetFileSize(Path.Combine(historyDirectory, filename));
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
				long size = CalculateHistorySize(Storage.MainStorage, "");
				if(Storage.BackupStorage.RequestFreeSpace(size))
				{
					Title = "Backing up...";
					progressBar1.Minimum = 0;
					progressBar1.Maximum = Storage.MainStorage.GetFileNames(App.DATA_DIR).Count();
					progressBar1.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(worker_DoWork);
					worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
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

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Each report adds one rather than reading the reported value, which keeps the bar in
			// step with the worker as long as every report follows exactly one copied file.
			progressBar1.Value++;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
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

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			worker = (BackgroundWorker)sender;
			e.Result = null;
			try
			{
				string backupsPath = "Backups";
				Storage.BackupStorage.CreateDirectory(backupsPath);
				// The backup point folder is named by the current tick count; Restore and Delete
				// rebuild the same name from the DateTime they are given, so only a value carrying
				// identical ticks finds this backup.
				string pointPath = Path.Combine(backupsPath, DateTime.Now.Ticks.ToString());
				Storage.BackupStorage.CreateDirectory(pointPath);
				string historyBackupPath = Path.Combine(pointPath, App.DATA_DIR);
				Storage.BackupStorage.CreateDirectory(historyBackupPath);
				Storage.BackupStorage.CopyFrom(Storage.MainStorage, App.DATA_FILENAME, Path.Combine(pointPath, App.DATA_FILENAME));
				// The data folder holds the library file (copied again here) and the imported
				// images, so the point keeps both.
				foreach(string filename in Storage.MainStorage.GetFileNames(App.DATA_DIR))
				{
					Storage.BackupStorage.CopyFrom(Storage.MainStorage, Path.Combine(App.DATA_DIR, filename), Path.Combine(historyBackupPath, filename));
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
					string pointPath = Path.Combine("Backups", point.Value.Ticks.ToString());
					string historyPath = Path.Combine(pointPath, App.DATA_DIR);
					long size = CalculateHistorySize(Storage.BackupStorage, pointPath);
					// Main storage is asked for a total size equal to the backup's contents,
					// because the restore replaces what is there instead of adding to it.
					if(Storage.MainStorage.RequestTotalSpace(size))
					{
						Title = "Restoring...";
						progressBar1.Minimum = 0;
						progressBar1.Maximum = Storage.BackupStorage.GetFileNames(historyPath).Count();
						progressBar1.Value = 0;
						BackgroundWorker worker = new BackgroundWorker();
						worker.WorkerReportsProgress = true;
						worker.DoWork += new DoWorkEventHandler(worker_DoWork2);
						worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged2);
						worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted2);
						// The point is passed as the worker argument so the background thread
						// rebuilds the same folder name without touching this dialog's state.
						worker.RunWorkerAsync((DateTime?)point);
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

		private void worker_ProgressChanged2(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value++;
		}

		private void worker_RunWorkerCompleted2(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreEvent, e.Result == null));
		}

		private void worker_DoWork2(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				DateTime? a = (DateTime?)e.Argument;
				string pointPath = Path.Combine("Backups", a.Value.Ticks.ToString());
				string mainPath = Path.Combine(pointPath, App.DATA_DIR);
				// The live library file and data folder are deleted before anything is copied
				// back, so a failure partway through leaves main storage with only the files
				// copied so far.
				Storage.MainStorage.DeleteFile(App.DATA_FILENAME);
				Storage.MainStorage.DeleteDirectory(App.DATA_DIR);
				Storage.MainStorage.CreateDirectory(App.DATA_DIR);
				foreach(string filename in Storage.BackupStorage.GetFileNames(mainPath))
				{
					Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(mainPath, filename), Path.Combine(App.DATA_DIR, filename));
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
					string pointPath = Path.Combine("Backups", point.Value.Ticks.ToString());
					string historyPath = Path.Combine(pointPath, App.DATA_DIR);
					Title = "Deleting...";
					progressBar1.Minimum = 0;
					progressBar1.Maximum = Storage.BackupStorage.GetFileNames(historyPath).Count();
					progressBar1.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(worker_DoWork3);
					worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged3);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted3);
					worker.RunWorkerAsync((DateTime?)point);
					result = true;
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
			return result;
		}

		private void worker_ProgressChanged3(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value++;
		}

		private void worker_RunWorkerCompleted3(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.DeleteEvent, e.Result == null));
		}

		private void worker_DoWork3(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker;
			int done = 0;
			e.Result = null;
			worker = (BackgroundWorker)sender;
			try
			{
				DateTime? a = (DateTime?)e.Argument;
				string pointPath = Path.Combine("Backups", a.Value.Ticks.ToString());
				string historyPath = Path.Combine(pointPath, App.DATA_DIR);
				foreach(string filename in Storage.BackupStorage.GetFileNames(historyPath))
				{
					Storage.BackupStorage.DeleteFile(Path.Combine(new string[] {Path.Combine(historyPath, filename)}));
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
				long size = CalculateHistorySize(StorageSystemLocal.Instance, "");
				if(StorageSystemIsolated.Instance.RequestTotalSpace(size))
				{
					Title = "Importing...";
					progressBar1.Minimum = 0;
					progressBar1.Maximum = StorageSystemLocal.Instance.GetFileNames(App.DATA_DIR).Count();
					progressBar1.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(worker_DoWork4);
					worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged4);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted4);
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

		private void worker_ProgressChanged4(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value++;
		}

		private void worker_RunWorkerCompleted4(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.ImportEvent, e.Result == null));
		}

		private void worker_DoWork4(object sender, DoWorkEventArgs e)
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
				long size = CalculateHistorySize(StorageSystemIsolated.Instance, "");
				if(StorageSystemLocal.Instance.RequestTotalSpace(size))
				{
					Title = "Exporting...";
					progressBar1.Minimum = 0;
					progressBar1.Maximum = StorageSystemIsolated.Instance.GetFileNames(App.DATA_DIR).Count();
					progressBar1.Value = 0;
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.DoWork += new DoWorkEventHandler(worker_DoWork5);
					worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged5);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted5);
					worker.RunWorkerAsync();
					Show();
				}
			}
			catch(Exception ex)
			{
				Error(ex);
			}
		}

		private void worker_ProgressChanged5(object sender, ProgressChangedEventArgs e)
		{
			progressBar1.Value++;
		}

		private void worker_RunWorkerCompleted5(object sender, RunWorkerCompletedEventArgs e)
		{
			if(e.Result != null)
			{
				MessageBox.Show(((Exception)e.Result).Message);
			}
			DialogResult = true;
			OnDone(new BackupRestoreArgs(BackupRestoreArgs.ExportEvent, e.Result == null));
		}

		private void worker_DoWork5(object sender, DoWorkEventArgs e)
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
			progressBar1 = (ProgressBar)FindName("progressBar1");
		}

		#endregion
	}
}
