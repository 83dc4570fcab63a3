using Archiver.Domain;
using System;
using System.Collections.Generic;
using System.IO;

namespace Archiver.Modules
{
  internal interface IDeprecatedGitRevisionHandling
  {
    /// <summary>
    /// Backups the files.
    /// </summary>
    bool boBackup(string sName = "", string sComment = "");

    /// <summary>
    /// Restores the revision.
    /// Restores it to the working directory.
    /// </summary>
    bool boRestoreRevision(Revision revision);

    /// <summary>
    /// Restores into a subdirectory rather than the working directory.
    /// </summary>
    bool boRestoreToSubDir(Revision revision);

    /// <summary>
    /// boGit selects git-aware copying; copyEvent receives each copied path.
    /// </summary>
    void vCopyDirectoryWithCopyEvent(DirectoryInfo source, DirectoryInfo target, bool boGit, Action<string> copyEvent);

    /// <summary>
    /// deleteAction is called for each item removed before a restore.
    /// </summary>
    void vCleanDirForRestore(DirectoryInfo sDir, Action<string> deleteAction);

    /// <summary>
    /// Returns List of Revisions that have been backuped. Vertify that 
    /// revision is valid. Other revisions might be available.
    /// </summary>
    IEnumerable<Revision> GetAllRevisions();

    /// <summary>
    /// Returns the newest saved revision.
    /// </summary>
    Revision GetRevisionHead();
  }
}
