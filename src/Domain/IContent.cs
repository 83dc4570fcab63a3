/*
 * Describes archived directory content: its revision history and head, the excluded paths, and how
 * to create revisions or restore one in place or into another directory.
 */
using ClrLib.Logging.Intf;

using System.Collections.Generic;

namespace Archiver.Domain
{
  public interface IContent
  {
    Revision Head { get; }
    IEnumerable<Revision> Revisions { get; }

    /// <summary>
    /// The directory whose content is archived.
    /// </summary>
    string RootDirectory { get; }

    IEnumerable<string> ExcludedDirectories { get; }
    IEnumerable<string> ExcludedFiles { get; }

    Revision CreateRevision(string name, string description = null);
    void ResetToHead();
    void Revert(Revision revision);
    void RevertInto(Revision revision, string targetDirectory);
  }
}
