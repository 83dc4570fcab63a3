using weldavik.bridge;
using weldavik.bridge.csharp;

using System;

namespace Archiver.Modules
{
  public interface IBackup : IDisposable
  {
    /// <summary>
    /// Controls whether automatic revisions are made.
    /// </summary>
    bool boRunAutoRevision { get; set; }
    string ProjectPath { get; }
    string UserPath { get; }

    void ShowHelp();

    /// <summary>
    /// Returns whether the backup succeeded.
    /// </summary>
    bool boBackup(string sName, string sComment);

    /// <summary>
    /// Unpacks the content of the archive and puts it into a new directory.
    /// </summary>
    bool restoreToSubFolder();

    void vRestoreRevision();

    /// <summary>
    /// Copies files into the directory to backup.
    /// </summary>
    void vSaveProjectFilesForArchiving();
  }
}
