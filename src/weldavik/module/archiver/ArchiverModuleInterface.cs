using Archiver.UI.Interface;

using weldavik.bridge;
using weldavik.bridge.csharp;


namespace weldavik.module.archiver
{
  public interface ArchiverModuleInterface
  {
    void AutomaticBackupsUI(ArchiverNetInterface archiverBridge);

    /// <summary>
    /// registryKey selects where automatic backup settings are read.
    /// </summary>
    void StartAutomaticBackups(IDirectories directories, ILocalization localization,
      string registryKey);

    /// <summary>
    /// Makes automatic revision to the backup root folder.
    /// </summary>
    void AutoBackup(bool forceBackup);

    /// <summary>
    /// Backs up the project.
    /// </summary>
    void DoBackup(string revisionName, string description);

    /// <summary>
    /// Copies user-chosen files into the project directory that gets archived.
    /// </summary>
    void CopyFilesIntoProjectDirectory();
  }
}
