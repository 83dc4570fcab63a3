/*
 * Connects the archiver's backup dialogs to two things held by BackupPlugin: the git revision
 * handler, and the host bridge that closes, reopens and saves the project and opens help. Each
 * public action logs "begin" and "end" around a call into DeprecatedGitRevisionHandlingInstance.
 * Both restore actions share one lazily created SelectRevisionUI, which supplies the chosen
 * revision. A full restore closes the project, restores and then reopens it, while a subfolder
 * restore leaves the project open. Dispose releases the shared dialog, and the finalizer only
 * marks the instance disposed.
 */
namespace Archiver.Modules {
  using ClrLib;
  using ClrLib.Logging.Intf;
  using ClrLib.System_wrappers;
  using weldavik.bridge;

  /// <summary>
  /// Wrapper for git implementation.
  /// </summary>
  public class Backup : IBackup {
    /// <summary>
    /// Flag to ensure that during a disposal of this instance, the disposal
    /// of the instance is not called again.
    /// </summary>
    private bool m_IAmDisposed;

    private BackupPlugin m_BackupPlugin;
    private LoggerInterface m_logger;
    private LogHelper<Backup> m_LogHelper;
    private ILocalization m_localization;
    private IWeldavikMessageBox m_MessageBox;
    /// <summary>
    /// Revision picker shared by restoreToSubFolder and vRestoreRevision; created on first use by
    /// SelectRevisionUIInstance and disposed in Dispose(true).
    /// </summary>
    private Archiver.UI.Interface.ISelectRevisionUI m_SelectRevisionUI;
    private bool m_SelectRevisionUIInitialized;
    /// <summary>
    /// Guards creation of m_SelectRevisionUI so that concurrent first accesses build only one
    /// dialog.
    /// </summary>
    private object m_Lock_SelectRevisionUI = new object();
    private bool m_ProjectDirIsNotNetwork;

    private Archiver.UI.Interface.ISelectRevisionUI SelectRevisionUIInstance {
      get {
        // Double-checked lock: the outer test skips locking once the dialog exists, and the inner
        // test stops a thread that waited on the lock from building a second instance. A null
        // field also triggers creation even when the flag is set.
        if (!m_SelectRevisionUIInitialized || m_SelectRevisionUI == null) {
          lock (m_Lock_SelectRevisionUI) {
            if (!m_SelectRevisionUIInitialized || m_SelectRevisionUI == null) {
              // m_ProjectDirIsNotNetwork is handed on as the dialog's restoreFromNetwork flag,
              // which adds a network line to the restore confirmation.
              m_SelectRevisionUI = new Archiver.UI.SelectRevisionUI(m_BackupPlugin.DeprecatedGitRevisionHandlingInstance, m_localization, m_ProjectDirIsNotNetwork);
              m_SelectRevisionUIInitialized = true;
            }
          }
        }

        return m_SelectRevisionUI;
      }
    }

    /// <summary>
    /// Stores its collaborators without null checks; projectDirIsOnNetwork is kept in
    /// m_ProjectDirIsNotNetwork and is only read when the revision picker is built.
    /// </summary>
    public Backup(LoggerInterface log, BackupPlugin backupPlugin, IWeldavikMessageBox messageBox, ILocalization localization,
      string projectPath, string userPath, bool projectDirIsOnNetwork) {
      m_LogHelper = new LogHelper<Backup>(log);
      m_logger = log;
      m_localization = localization;
      m_MessageBox = messageBox;
      m_BackupPlugin = backupPlugin;
      ProjectPath = projectPath;
      UserPath = userPath;
      m_ProjectDirIsNotNetwork = projectDirIsOnNetwork;
    }

    /// <summary>
    /// Finalizer.
    /// </summary>
    ~Backup () {
      Dispose(false);
    }

    /// <summary>
    /// Getter and setter for automatic backup option.
    /// </summary>
    public bool boRunAutoRevision { get; set; }

    public string ProjectPath { get; private set; }

    public string UserPath { get; private set; }

    public void ShowHelp() {
      // Help is opened through the host bridge; when the plugin has no bridge, the call does
      // nothing.
      if (m_BackupPlugin.m_archiverBridge != null) {
        m_BackupPlugin.m_archiverBridge.openHelp();
      }
    }

    /// <summary>
    /// Backup action for revision handling.
    /// </summary>
    /// <param name="sName">Name.</param>
    /// <param name="sComment">Comment.</param>
    /// <returns><c>true</c> if backup was successful, <c>false</c> otherwise.</returns>
    public bool boBackup(string sName, string sComment) {
      m_LogHelper.log("boBackup", string.Format("begin (sName={0}, sComment={1})", sName, sComment));
      try {

        // The result is whatever the git handler reports; exceptions from it propagate after the
        // finally block has logged "end".
        bool r = m_BackupPlugin.DeprecatedGitRevisionHandlingInstance.boBackup(
          sName,
          sComment);

        // Only the exact name "Autobackup" is logged as an auto backup, the same name
        // SelectRevisionUI hides when its auto checkbox is cleared; e.g. sName "Weekly" with r
        // true logs "Manual backup: success".
        m_LogHelper.log("boBackup", string.Format("{0}: {1}", "Autobackup".Equals(sName) ? "Auto backup" : "Manual backup", r ? "success" : "failed"));

        return r;
        
      } finally {
        m_LogHelper.log("boBackup", "end");
      }
    }

    /// <summary>
    /// Restore selected revision from repository to subfolder.
    /// Shows a dialog <see cref="Archiver.UI.Interface.ISelectRevisionUI"/> to select one revision.
    /// </summary>
    /// <returns><c>true</c> if restore was successful, <c>false</c> otherwise.</returns>
    public bool restoreToSubFolder () {
      m_LogHelper.log("restoreToSubFolder", "begin");
      try {

        // Without a git handler the picker cannot be built, so the dialog is skipped and a failure
        // message is shown instead.
        if (m_BackupPlugin.DeprecatedGitRevisionHandlingInstance != null) {

          // SetDialogText accepts only this localized title or the normal restore title; any other
          // text throws.
          SelectRevisionUIInstance.SetDialogText(m_localization.localize("Archiver", "Dialog_Title_RestoreIntoArchive"));

          // Shown modally, owned by the current process's main window. Any result other than OK
          // counts as a cancel, including answering No in the picker's own confirmation, which
          // turns the result into Cancel.
          if (SelectRevisionUIInstance.ShowDialog(new ClrLib.WindowsWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle)) == System.Windows.Forms.DialogResult.OK) {

              // Restores into a subfolder without closing the open project, unlike
              // vRestoreRevision.
              if (m_BackupPlugin.DeprecatedGitRevisionHandlingInstance.boRestoreToSubDir(SelectRevisionUIInstance.SelectedRevision)) {
                m_LogHelper.log("restoreToSubFolder", "Restore revision to subfolder success");
                m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_SuccessfullyRestoredProject"));
                return true;
              } else {
                m_LogHelper.log("restoreToSubFolder", "Restore revision to subfolder failed");
                m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_FailedToRestoreProject"));
                return false;
              }

          } else {
            // A cancel shows no message box and returns false, the same value a failed restore
            // returns.
            m_LogHelper.log("restoreToSubFolder", "Restore revision to subfolder canceled");
            return false;
          }
        } else {
          m_LogHelper.log("restoreToSubFolder", "Restore revision to subfolder failed");
          m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_FailedToRestoreProject"));
          return false;
        }

      } finally {
        m_LogHelper.log("restoreToSubFolder", "end");
      }

    }

    /// <summary>
    /// Restore selected revision from repository.
    /// Shows a dialog <see cref="UI.SelectRevisionUI"/> to select one revision.
    /// </summary>
    public void vRestoreRevision() {
      m_LogHelper.log("vRestoreRevision", "begin");
      try {

        if (m_BackupPlugin.DeprecatedGitRevisionHandlingInstance != null) {
          // Held in a local so that the title, the dialog and the selected revision all come from
          // the same shared instance.
          Archiver.UI.Interface.ISelectRevisionUI selectRevisionUI = SelectRevisionUIInstance;

          selectRevisionUI.SetDialogText(m_localization.localize("Archiver", "Dialog_Title_Restore"));

          if (selectRevisionUI.ShowDialog(new ClrLib.WindowsWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle)) == System.Windows.Forms.DialogResult.OK) {

            // The project is closed before its files are restored; if closing throws, the full
            // exception text is shown and the method returns without restoring or reopening.
            try {
              m_BackupPlugin.m_archiverBridge.closeProject();
              m_LogHelper.log("vRestoreRevision", "close project");
            } catch (System.Exception ex) {
              m_LogHelper.log("vRestoreRevision", string.Format("restore revision failed: Error during closing project:\n{0}", ex.ToString()));
              m_MessageBox.Show(ex.ToString());
              return;
            }

            m_LogHelper.log("vRestoreRevision", "start restoring");
            if (m_BackupPlugin.DeprecatedGitRevisionHandlingInstance.boRestoreRevision(selectRevisionUI.SelectedRevision))
            {
              m_LogHelper.log("vRestoreRevision", "restore revision successful");
              m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_SuccessfullyRestoredProject"));
            } else {
              m_LogHelper.log("vRestoreRevision", "restore revision failed");
              m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_FailedToRestoreProject"));
            }

            // Reopened after both success and failure, so the project is loaded again either way.
            m_BackupPlugin.m_archiverBridge.openProject();

          }
        } else {
          m_LogHelper.log("vRestoreRevision", "restore revision failed");
          m_MessageBox.Show(m_localization.localize("Archiver", "MessageBox_FailedToRestoreProject"));
        }

      } finally {
        m_LogHelper.log("vRestoreRevision", "end");
      }
    }

    /// <summary>
    /// Sets the plugin's m_boArchivingInProgress flag for the duration of the bridge save; the
    /// finally block clears it even when saveFiles throws.
    /// </summary>
    public void vSaveProjectFilesForArchiving() {
      m_BackupPlugin.m_boArchivingInProgress = true;
      try {
        m_BackupPlugin.m_archiverBridge.saveFiles();
      } finally {
        m_BackupPlugin.m_boArchivingInProgress = false;
      }
    }

    /// <summary>
    /// Releases the shared dialog, then suppresses the finalizer, since Dispose(false) would only
    /// set the disposed flag again.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }


#region IDisposable implementation

    /// <summary>
    /// Implementation of IDisposable.
    /// </summary>
    /// <param name="disposeWasCalled">True if the disposal was hit directly
    /// from user code. False if the disposal happens from the destructor/finalizer.
    /// </param>
    private void Dispose(bool disposeWasCalled) {
      // Repeated calls return here, so the dialog is disposed at most once.
      if (m_IAmDisposed) {
        return;
      }

      // The dialog is a managed object, so it is only disposed on an explicit Dispose call and not
      // from the finalizer, where it may already have been finalized.
      if (disposeWasCalled) {
        if (m_SelectRevisionUIInitialized) {
          m_SelectRevisionUI.Dispose();
          m_SelectRevisionUIInitialized = false;
          m_SelectRevisionUI = null;
          m_Lock_SelectRevisionUI = null;
        }
      }

      // Report as disposed.
      m_IAmDisposed = true;
    }

#endregion
  }
}
