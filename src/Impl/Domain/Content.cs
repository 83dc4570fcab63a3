/*
 * Treats a root directory as versioned content. The constructor makes sure the directory exists,
 * picks a revision store (Git-backed by default) and sets Head to the first revision that store
 * returns. CreateRevision saves the current state through the store and makes the result the new
 * Head. ResetToHead, Revert and RevertInto all end in the store's LoadRevision. Each store call
 * receives this object, so the store reads RootDirectory and Revisions back from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Archiver.Domain;
using Archiver.Impl.Infrastructure;
using Archiver.Infrastructure;

namespace Archiver.Impl.Domain
{
    public class Content : IContent
    {
        /// <summary>
        /// rootDirectory must not be blank. A missing directory is created here, and an IOException
        /// while creating it is rethrown as ArgumentException.
        /// </summary>
        public Content(string rootDirectory, IRevisionPersistenceStore revisionPersistenceStore = null)
        {
            if (string.IsNullOrWhiteSpace(rootDirectory)) throw new ArgumentNullException(nameof(rootDirectory));

            if (!Directory.Exists(rootDirectory))
            {
                try
                {
                    Directory.CreateDirectory(rootDirectory);
                }
                catch (IOException ex)
                {
                    throw new ArgumentException("Couldn't create root directory.", nameof(rootDirectory), ex);
                }
            }

            RootDirectory = rootDirectory;

            m_ExcludedDirectories = new List<string>();

            m_ExcludedFiles = new List<string>();

            // RootDirectory has to be assigned before the default store is built, because that
            // store is given RootDirectory and requires the directory to exist, which the step
            // above ensures.
            RevisionPersistenceStore = revisionPersistenceStore ?? new GitRevisionPersistenceStore(RootDirectory);

            // The store receives this object while the constructor is still running; RootDirectory
            // and RevisionPersistenceStore are already set by then. With no revisions Head stays
            // null.
            var revisions = RevisionPersistenceStore.GetAllRevisions(this);
            if (revisions.Any())
            {
                Head = revisions.First();
            }

        }

        private IEnumerable<string> m_ExcludedDirectories;

        private IEnumerable<string> m_ExcludedFiles;

        public Revision Head { get; private set; }

        /// <summary>
        /// Asks the store again on every access, so each read may go back to Git.
        /// </summary>
        public IEnumerable<Revision> Revisions => RevisionPersistenceStore.GetAllRevisions(this);

        public string RootDirectory { get; private set; }

        public IEnumerable<string> ExcludedDirectories => m_ExcludedDirectories;

        public IEnumerable<string> ExcludedFiles => m_ExcludedFiles;

        internal IRevisionPersistenceStore RevisionPersistenceStore { get; private set; }

        public Revision CreateRevision(string name, string description = null)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            Head = RevisionPersistenceStore.SavesCurrentStateAsRevision(this, name, description);
            return Head;
        }

        public void ResetToHead()
        {
            // With no revision yet there is nothing to reset to, so the call is skipped without
            // error.
            if (Head == null) return;
            Revert(Head);
        }

        public void Revert(Revision revision)
        {
            if (revision == null) throw new ArgumentNullException(nameof(revision));

            // The target equals RootDirectory here, so the Git store resets the repository in
            // place instead of cloning.
            RevertInto(revision, RootDirectory);
        }

        public void RevertInto(Revision revision, string targetDirectory)
        {
            if (revision == null) throw new ArgumentNullException(nameof(revision));
            // A missing target directory is created first, and a failure to create it surfaces as
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(targetDirectory)) throw new ArgumentNullException(nameof(targetDirectory));

            if (!Directory.Exists(targetDirectory))
            {
                try
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                catch (IOException ex)
                {
                    throw new ArgumentException($"Failed to create directory '{targetDirectory}'.", nameof(targetDirectory), ex);
                }
            }

            RevisionPersistenceStore.LoadRevision(this, revision, targetDirectory);
        }
    }
}
