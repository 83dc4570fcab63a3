/*
 * Keeps the revision history of one project folder. Revisions are created and listed through the
 * IContent built from the project path, and a revision is restored either over the project folder
 * through a ProgressBarUI dialog or into a time-stamped sub folder through a progress bar
 * controller. The three bool methods log begin and end, catch every exception, log its full text
 * and return false instead of throwing. The copy and clean helpers work on folders directly, clear
 * read-only attributes and report each path to a callback; they apply the skip list only at the
 * top level of the folder given.
 */
namespace Archiver.Modules {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Windows.Forms;
  using Archiver.Domain;
  using Archiver.Impl.Domain;
  using Archiver.Infrastructure;
  using ClrLib;
  using ClrLib.Interfaces;
  using ClrLib.Logging.Intf;
  using weldavik.bridge;

  /// <summary>
  /// The project folder's revisions, kept in git through <see cref="Content"/>.
  /// </summary>
  internal class DeprecatedGitRevisionHandling : IDeprecatedGitRevisionHandling {
    /// <summary>
    /// The raw logger is handed on to dialogs, controllers and FileSystem, while m_LogHelper writes
    /// this class's own begin, end and failure lines.
    /// </summary>
    private LoggerInterface m_logger;
    private LogHelper<DeprecatedGitRevisionHandling> m_LogHelper;
    private BackupPlugin m_BackupPlugin;
    private string m_ProjectPath;
    private IContent m_Content;

    /// <summary>
    /// Throws when the project's repository cannot be set up.
    /// </summary>
    public DeprecatedGitRevisionHandling(LoggerInterface log, IDirectories weldavikDirectories, string projectPath, string userPath, BackupPlugin backupPlugin) {
      m_LogHelper = new LogHelper<DeprecatedGitRevisionHandling>(log);
      m_logger = log;
      m_BackupPlugin = backupPlugin;
      m_ProjectPath = projectPath;
      m_Content = new Content(projectPath);
    }

    /// <summary>
    /// True only when CreateRevision returns without throwing.
    /// </summary>
    public bool boBackup(string sName = "", string sComment = "") {
      m_LogHelper.log("boBackup", string.Format("begin (sName={0}, sComment={1})", sName, sComment));
      try {
        m_Content.CreateRevision(sName, sComment);
        return true;
      } catch (Exception ex) {
        m_LogHelper.log("boBackup", string.Format("backup failed:\n{0}", ex.ToString()));
        return false;
      } finally {
        m_LogHelper.log("boBackup", "end");
      }
    }

    /// <summary>
    /// <see cref="UI.ProgressBarUI"/> does the work in a temporary folder, which it deletes when done.
    /// </summary>
    public bool boRestoreRevision(Revision revision) {
      m_LogHelper.log("boRestoreRevision", string.Format("begin (revision={0})", revision));
      try {
        var tempDir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "Archiver_" + Guid.NewGuid().ToString("N")));
        // The using block disposes the dialog whether it closes with OK or not.
        using (var progressBarUI = new UI.ProgressBarUI(m_logger, this, m_BackupPlugin.m_localization, m_BackupPlugin,
          Configuration.Instance.PATH_TO_GIT_EXE, tempDir, new DirectoryInfo(m_ProjectPath), revision)) {
          // Cancel or any result other than OK gives false, even though nothing was thrown.
          return progressBarUI.ShowDialog() == DialogResult.OK;
        }
      } catch (Exception ex) {
        m_LogHelper.log("boRestoreRevision", string.Format("restore failed:\n{0}", ex.ToString()));
        return false;
      } finally {
        m_LogHelper.log("boRestoreRevision", "end");
      }
    }

    /// <summary>
    /// The sub folder of the project's backup folder is named after the revision's creation time.
    /// </summary>
    public bool boRestoreToSubDir(Revision revision) {
      m_LogHelper.log("boRestoreToSubDir", string.Format("begin (revision={0})", revision));
      try {
        // Trimming backslashes matters because a constant that starts with one would make
        // Path.Combine treat it as rooted and drop the project path. The time format has
        // one-second resolution, so two revisions created in the same second map to the same
        // folder.
        var targetDir = Path.Combine(m_ProjectPath, Constants.sBACKUP_DIRECTORY.Trim('\\'), revision.CreationTime.ToString("yyyyMMdd_HHmmss"));
        IProgressBarController controller = ProgressBarFactories.ControllerFactoryInstance.CreateRevertRevisionIntoProgressBarController(
          revision, m_ProjectPath, targetDir, m_logger, m_BackupPlugin.m_localization);
        ProgressBarFactories.UIFactoryInstance.CreateProgressBarUi(m_BackupPlugin.m_localization.localize("Archiver", "Dialog_ProgressBarHeader")).vShowDialog(controller);
        // Success is judged only by the step counts: a dialog that ends early returns false
        // without any exception.
        return controller.NrStepsDone == controller.NrStepsTotal;
      } catch (Exception ex) {
        m_LogHelper.log("boRestoreToSubDir", string.Format("restore failed:\n{0}", ex.ToString()));
        return false;
      } finally {
        m_LogHelper.log("boRestoreToSubDir", "end");
      }
    }

    /// <summary>
    /// Overwrites read-only files. The top-level folders of <see cref="BackupPlugin.sSubDirsToSkip"/>
    /// are left out, but for .git when boGit is true.
    /// </summary>
    public void vCopyDirectoryWithCopyEvent(DirectoryInfo source, DirectoryInfo target, bool boGit, Action<string> copyEvent) {
      // The Where is lazy, so sSubDirsToSkip is read again on every Contains call in
      // vCopyDirectory. Names are compared exactly and case-sensitively, so ".Git" would not be
      // taken out of the list.
      vCopyDirectory(source, target, BackupPlugin.sSubDirsToSkip.Where(sDir => !(boGit && sDir == ".git")), copyEvent);
    }

    private static void vCopyDirectory(DirectoryInfo source, DirectoryInfo target, IEnumerable<string> subDirsToSkip, Action<string> copyEvent) {
      // Create does nothing when the folder already exists, so copying over an existing tree
      // works.
      target.Create();
      foreach (FileInfo file in source.GetFiles()) {
        var targetFile = new FileInfo(Path.Combine(target.FullName, file.Name));
        if (targetFile.Exists) {
          // A read-only target would make CopyTo with overwrite throw, so its attributes are reset
          // first.
          targetFile.Attributes = FileAttributes.Normal;
        }
        file.CopyTo(targetFile.FullName, true);
        // The callback gets the source path, once per copied file.
        copyEvent(file.FullName);
      }
      foreach (DirectoryInfo dir in source.GetDirectories().Where(d => !subDirsToSkip.Contains(d.Name))) {
        // Deeper levels get an empty skip list, so a nested folder that shares a skipped name is
        // still copied.
        vCopyDirectory(dir, new DirectoryInfo(Path.Combine(target.FullName, dir.Name)), Enumerable.Empty<string>(), copyEvent);
      }
    }

    /// <summary>
    /// Deletes all but the top-level folders of <see cref="BackupPlugin.sSubDirsToSkip"/>, .git among them.
    /// </summary>
    public void vCleanDirForRestore(DirectoryInfo sDir, Action<string> deleteAction) {
      foreach (FileInfo file in sDir.GetFiles()) {
        // Delete throws on a read-only file, hence the attribute reset.
        file.Attributes = FileAttributes.Normal;
        file.Delete();
        // The callback runs after deletion, so the path it gets no longer exists.
        deleteAction(file.FullName);
      }
      var fileSystem = new FileSystem(m_logger);
      foreach (DirectoryInfo dir in sDir.GetDirectories().Where(d => !BackupPlugin.sSubDirsToSkip.Contains(d.Name))) {
        // An exception here propagates to the caller and leaves the folder partly cleaned.
        fileSystem.DeleteDirectoryIgnoringReadOnlyFiles(dir.FullName);
        deleteAction(dir.FullName);
      }
    }

    /// <summary>
    /// Newest first.
    /// </summary>
    public IEnumerable<Revision> GetAllRevisions() {
      return m_Content.Revisions;
    }

    public Revision GetRevisionHead() {
      return m_Content.Head;
    }
  }
}
