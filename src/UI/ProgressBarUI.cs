using ClrLib;
using ClrLib.Logging.Intf;
using weldavik.bridge;
using Archiver.Domain;
using Archiver.Infrastructure;
using Archiver.Modules;
using Archiver.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

#pragma warning disable 1591

// ============================     WARNING     ==============================
// ==     Never execute method InitializeComponent() manually after ctor   ==
// ==          The method is the Application Framework initializer!        ==
// ============================     WARNING     ============================

namespace Archiver.UI
{
	/// <summary>
	/// Provides a progressbar dialog window while restoring a snapshot
	/// </summary>
	public class ProgressBarUI : Form
	{
		private readonly LoggerInterface m_logger;

		#region Member UI

		/// <summary>
		/// the background worker, that will process all the action to restore
		/// </summary>
		internal BackgroundWorker m_ProgressWorker;

		#endregion

		#region Member Model classes

		/// <summary>
		/// the model class for revisions
		/// </summary>
		private readonly IDeprecatedGitRevisionHandling m_GitRevisionHandling;

		/// <summary>
		/// the backup model class
		/// </summary>
		private readonly BackupPlugin m_autoBackup;

		#endregion

		#region Member Variables

		/// <summary>
		/// the path to the git.exe
		/// </summary>
		private readonly string m_sGitPath;

		/// <summary>
		/// the path to the directory where the backup is extracted to - this is where the user work will be
		/// restored. To this directory the the prj dir will be made readable before closing the dialog!
		/// </summary>
		private readonly DirectoryInfo m_tempDir;

		/// <summary>
		/// the path to the project directory - work will happen and then there is the sync of the work with the
		/// temp directory
		/// </summary>
		private readonly DirectoryInfo m_prjDir;

		/// <summary>
		/// the revision which is used for restore
		/// </summary>
		private readonly Revision m_revision;

		/// <summary>
		/// the localization to translate strings
		/// </summary>
		private readonly ILocalization m_localization;

		#endregion

		#region c'tor/d'tor

		/// <summary>
		/// constructor of the class ProgressBarUI
		/// </summary>
		/// <param name="log">the logger</param>
		/// <param name="revision">the revision class for archiver</param>
		/// <param name="localization">the localization to translate strings</param>
		/// <param name="backup">the backup model class</param>
		/// <param name="sGitPath">the path to the git.exe</param>
		/// <param name="tempDir">the path to the directory where the backup is extracted to - this is where the user
		/// work will be restored. To this directory the the prj dir will be made readable before closing the dialog!
		/// </param>
		/// <param name="prjDir">the path to the project directory - work will happen and then there is the sync of the
		/// work with the temp directory</param>
		/// <param name="rev">the revision which is restored</param>
		internal ProgressBarUI(LoggerInterface log,
						   IDeprecatedGitRevisionHandling revision, 
						   ILocalization localization,
						   BackupPlugin backup, 
						   string sGitPath,
						   DirectoryInfo tempDir, 
						   DirectoryInfo prjDir,
						   Revision rev)
		{
			if (log == null)
			{
				throw new ArgumentNullException("log");
			}

			if (revision == null)
			{
				throw new ArgumentNullException("revision");
			}

			if (localization == null)
			{
				throw new ArgumentNullException("localization");
			}

			if (backup == null)
			{
				throw new ArgumentNullException("backup");
			}

			if (sGitPath == null)
			{
				throw new ArgumentNullException("sGitPath");
			}

			if (tempDir == null)
			{
				throw new ArgumentNullException("tempDir");
			}

			if (prjDir == null)
			{
				throw new ArgumentNullException("prjDir");
			}

			if (rev == null)
			{
				throw new ArgumentNullException("rev");
			}

			// InitializeComponent must run before the title is set below, because it assigns the
			// designer default "Restoring Backup" to Text and would overwrite the localized
			// header.
			InitializeComponent();

			m_logger = log;
			m_GitRevisionHandling = revision;
			m_autoBackup = backup;
			m_sGitPath = sGitPath;
			m_tempDir = tempDir;
			m_prjDir = prjDir;
			m_revision = rev;
			m_localization = localization;
			Text = m_localization.localize("Archiver", "Dialog_ProgressBarHeader");

			m_ProgressWorker = new BackgroundWorker();
			// The worker is started from Shown rather than from the constructor, so progress
			// reports only arrive once the dialog's controls exist and are visible.
			Shown += vProgressbarShown;
			m_ProgressWorker.WorkerReportsProgress = true;
			m_ProgressWorker.WorkerSupportsCancellation = false;
			m_ProgressWorker.DoWork += backgroundWorker_DoWork;
			m_ProgressWorker.ProgressChanged += backgroundWorker_ProgressChanged;
			m_ProgressWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
		}

		#endregion

		#region Events

		/// <summary>
		/// The callback when the dialog is shown
		/// </summary>
		/// <param name="sender">the sender who is noticed</param>
		/// <param name="e">the event arguments</param>
		private void vProgressbarShown(object sender, EventArgs e)
		{
			m_ProgressWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Runs on the UI thread after DoWork ends, whether it succeeded or threw. DialogResult is
		/// OK only when DoWork ended without error and with e.Result true, else Abort; e.Error is
		/// logged.
		/// </summary>
		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (Directory.Exists(m_tempDir.FullName))
			{
				// Delete the temporary directory in a separate thread.
				var thread = new Thread(delegate ()
				{
					var fileSystem = new FileSystem();
					fileSystem.DeleteDirectoryIgnoringReadOnlyFiles(m_tempDir.FullName);
				});
				thread.Start();
			}

			if (e.Error != null)
			{
				m_logger.Error("Error in progress bar dialog: "+e.Error.ToString());
			}
			DialogResult = e.Error == null && (bool)e.Result ? DialogResult.OK : DialogResult.Abort;

			Close();
		}

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Result stays false unless every stage completes; only the last line of the happy
			// path sets it to true.
			e.Result = false;
			try
			{
				var worker = sender as BackgroundWorker;
				if (worker == null)
				{
					throw new ArgumentException("Given parameter is not of type BackgroundWorker.", nameof(sender));
				}

				// If locked files are found the restore is skipped before any revision is made,
				// and the bar jumps straight to 100.
				if (!m_autoBackup.boCheckForLockedFiles())
				{
					worker.ReportProgress(100);
					DialogResult = DialogResult.Abort;
					return;
				}

				// 0%
				worker.ReportProgress(0);
				// A safety revision of the current project is committed first, so the state being
				// replaced can still be reached afterwards.
				var nTaskCreateRevision = new Task(() =>
					m_GitRevisionHandling.boBackup("Autobackup", m_localization.localize("Archiver", "Comment_AutoCreatedRevision")));
				nTaskCreateRevision.Start();
				int nCurrent = 0;
				// Polls every 250 ms and shows one to ten dots (".", "..", ... "..........", then
				// back to ".") as a liveness hint, because boBackup gives no progress of its own.
				while(! nTaskCreateRevision.IsCompleted && ! nTaskCreateRevision.IsFaulted)
				{
					if (nCurrent == 10)
					{
						nCurrent = 0;
					}
					worker.ReportProgress(0, new string('.', ++nCurrent));
					Thread.Sleep(250);
				}
				// A faulted Task holds an AggregateException; rethrowing it sends it to
				// RunWorkerCompleted as e.Error.
				if (nTaskCreateRevision.Exception != null)
				{
					DialogResult = DialogResult.Abort;
					throw nTaskCreateRevision.Exception;
				}

				// First we need to move the current content of ProjektDirectory to temp with copy 
				// - old files will be deleted
				// - new ones will be added
				// - files which are not touched due to higher file change time will keep for better user experience
				worker.ReportProgress(20);
				// The project is mirrored into the temp folder first, so the hard reset below only
				// touches the copy and never the project itself.
				m_GitRevisionHandling.vCopyDirectoryWithCopyEvent(m_prjDir, m_tempDir,
								true, s => m_ProgressWorker.ReportProgress(20, $"{m_localization.localize("Archiver", "Dialog_Label_Copy")} {Str.sShortenText(s, 40)}"));

				// Restore the chosen revision in the temporary directory, so it can be transferred to the destination.
				worker.ReportProgress(40);
				nTaskCreateRevision = new Task(() =>{
					// The revision Id is appended straight into the git command line, so it must
					// be a valid commit reference for the repository in the temp folder.
					GitReposFactory.Instance.CreateGitRepos(m_logger, m_sGitPath, m_tempDir.FullName).sCommand("reset --hard " + m_revision.Id); });
				nTaskCreateRevision.Start();
				nCurrent = 0;
				while(! nTaskCreateRevision.IsCompleted && ! nTaskCreateRevision.IsFaulted)
				{
					if (nCurrent == 10)
					{
						nCurrent = 0;
					}
					worker.ReportProgress(40, new string('.', ++nCurrent));
					Thread.Sleep(250);
				}
				if (nTaskCreateRevision.Exception != null)
				{
					DialogResult = DialogResult.Abort;
					throw nTaskCreateRevision.Exception;
				}

				// Transfer files from temporary directory to destination.
				worker.ReportProgress(60);
				// The project folder is cleared before the copy back, so files that are missing
				// from the restored revision do not survive.
				m_GitRevisionHandling.vCleanDirForRestore(m_prjDir, s => m_ProgressWorker.ReportProgress(60, $"{m_localization.localize("Archiver", "Dialog_Label_Delete")} {Str.sShortenText(s, 20)}"));

				m_GitRevisionHandling.vCopyDirectoryWithCopyEvent(m_tempDir, m_prjDir,
											 false, s =>m_ProgressWorker.ReportProgress(60, $"{m_localization.localize("Archiver", "Dialog_Label_Copy")} {Str.sShortenText(s, 40)}"));

				// We need to do the backup after copy to make the files readable in the archiver 
				// view again. As the user decided to go to this revision, we need to have a new 
				// backup revision.
				worker.ReportProgress(80);
				// A new revision is committed after the copy so the restored state becomes the
				// newest entry; the comment text gets the original revision's creation time.
				nTaskCreateRevision = new Task(() =>
					m_GitRevisionHandling.boBackup("Restore", m_localization.localize("Archiver", "Comment_RestoredProject") + m_revision.CreationTime.ToString()));
				nTaskCreateRevision.Start();
				nCurrent = 0;
				while(! nTaskCreateRevision.IsCompleted && ! nTaskCreateRevision.IsFaulted)
				{
					if (nCurrent == 10)
					{
						nCurrent = 0;
					}
					worker.ReportProgress(80, new string('.', ++nCurrent));
					Thread.Sleep(250);
				}
				if (nTaskCreateRevision.Exception != null)
				{
					DialogResult = DialogResult.Abort;
					throw nTaskCreateRevision.Exception;
				}
				e.Result = true;

				worker.ReportProgress(100);
			}
			catch (Exception)
			{
				DialogResult = DialogResult.Abort;
				throw;
			}
		}

		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Only the percentages 0, 20, 40, 60, 80 and 100 are ever reported, and each one
			// selects a stage label. The dot-only updates repeat the stage's percentage, so the
			// label stays the same while the detail line changes.
			var nCurrent = e.ProgressPercentage;

			// Any non-string user state clears the detail line, so a percentage-only report also
			// wipes the previous file name or dots.
			if (e.UserState != null && e.UserState.GetType() == typeof (string))
			{
				currentDetail.Text = (string) e.UserState;
			}
			else
			{
				currentDetail.Text = string.Empty;
			}

			progressBar1.Value = nCurrent;

			switch(e.ProgressPercentage)
			{
				case 0:
					label1.Text = m_localization.localize("Archiver", "Dialog_Label_CreatingRevision");
					break;
				case 20:
					label1.Text = m_localization.localize("Archiver", "Dialog_Label_CreateTemporaryFiles");
					break;
				case 40:
					label1.Text = m_localization.localize("Archiver", "Dialog_Label_RestoreSelectedRevision");
					break;
				case 60:
					label1.Text = m_localization.localize("Archiver", "Dialog_Label_MoveFiles");
					break;
				case 80:
					label1.Text = m_localization.localize("Archiver", "Dialog_Label_RemoveTemporaryFiles");
					break;
				case 100:
					label1.Text = string.Empty;
					break;
			}
		}
		#endregion

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		private ProgressBar progressBar1;
		private Label label1;
		private Label currentDetail;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			progressBar1 = new ProgressBar();
			label1 = new Label();
			currentDetail = new Label();
			SuspendLayout();
			// 
			// progressBar1
			// 
			progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			progressBar1.Location = new Point(18, 47);
			progressBar1.Margin = new Padding(4, 5, 4, 5);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new Size(614, 65);
			progressBar1.TabIndex = 0;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new Point(14, 17);
			label1.Margin = new Padding(4, 5, 4, 5);
			label1.Name = "label1";
			label1.Size = new Size(0, 20);
			label1.TabIndex = 1;
			// 
			// currentDetail
			// 
			currentDetail.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			currentDetail.AutoSize = true;
			currentDetail.Location = new Point(14, 146);
			currentDetail.Margin = new Padding(4, 0, 4, 0);
			currentDetail.Name = "currentDetail";
			currentDetail.Size = new Size(0, 20);
			currentDetail.TabIndex = 2;
			// 
			// ProgressBarUI
			// 
			AutoScaleDimensions = new SizeF(9F, 20F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(660, 177);
			ControlBox = false;
			Controls.Add(currentDetail);
			Controls.Add(label1);
			Controls.Add(progressBar1);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Margin = new Padding(4, 5, 4, 5);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProgressBarUI";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Restoring Backup";
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

		#endregion
	}
}

#pragma warning restore 1591
