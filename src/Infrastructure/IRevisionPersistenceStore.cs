/*
 * Persists revisions of a content: it saves the current state as a named revision, lists all
 * revisions, and loads one into a target directory.
 */
using Archiver.Domain;

using System.Collections.Generic;

namespace Archiver.Infrastructure
{
  public interface IRevisionPersistenceStore
  {
    Revision SavesCurrentStateAsRevision(
      IContent content, string name, string description = null);
    IEnumerable<Revision> GetAllRevisions(IContent content);
    void LoadRevision(IContent content, Revision revision, string targetDirectory);
  }
}
