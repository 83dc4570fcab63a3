/*
 * Stores revisions of a content directory as Git commits, through an IGitWrapper bound to that
 * directory. Commit messages carry the revision name and description between the tags defined in
 * GitRevisionTranslator. Reading goes the other way: each commit is parsed back into a Revision,
 * and commits whose messages don't parse are left out. LoadRevision resets the repository when the
 * target is the content's root and clones the commit into any other directory. The Git executable
 * path and the ignore file come from Configuration.Instance when the store is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ClrLib.GIT.Intf;
using ClrLib.System_wrappers;

using Archiver.Domain;
using Archiver.Impl.Domain;
using Archiver.Infrastructure;

namespace Archiver.Impl.Infrastructure
{
    public class GitRevisionPersistenceStore : IRevisionPersistenceStore
    {
        /// <summary>
        /// Needs an existing directory. Configuration.Instance.PATH_TO_GIT_EXE must already hold
        /// the Git path, since the wrapper is created with it here.
        /// </summary>
        internal GitRevisionPersistenceStore(string rootPath)
        {
            if (string.IsNullOrWhiteSpace(rootPath)) throw new ArgumentNullException(nameof(rootPath));
            if (!Directory.Exists(rootPath)) throw new ArgumentException($"Directory {rootPath} must exist.", nameof(rootPath));

            m_gitWrapper = GitReposFactory.Instance.CreateGitWrapper(Configuration.Instance.PATH_TO_GIT_EXE, rootPath, new ProcessStarter());


            // The configured ignore file is passed only when it is set and exists on disk;
            // otherwise the default settings are applied with no ignore file.
            if (!string.IsNullOrWhiteSpace(Configuration.Instance.IgnoreFile) 
                && File.Exists(Configuration.Instance.IgnoreFile)
            )
            {
                m_gitWrapper.ConfigDefaultSettings(Configuration.Instance.IgnoreFile);
            }
            else
            {
                m_gitWrapper.ConfigDefaultSettings(sIgnoreFile: null);
            }
        }

        public IEnumerable<Revision> GetAllRevisions(IContent content)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));

            IList<IGitCommit> commits = m_gitWrapper.GetAllCommits();

            // A null commit list from the wrapper yields an empty list instead of null.
            return commits == null
                ? new List<Revision>()
                : GitRevisionTranslator.TranslateGitLogToRevisions(commits)
            ;
        }

        public void LoadRevision(IContent content, Revision revision, string targetDirectory)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            if (revision == null) throw new ArgumentNullException(nameof(revision));
            // Membership is checked against a fresh commit list read through content.Revisions and
            // relies on Revision's equality, so each load reads the full commit list once more.
            if (!content.Revisions.Contains(revision)) throw new ArgumentException("Given revision is not part of given content.", nameof(revision));
            if (string.IsNullOrWhiteSpace(targetDirectory)) throw new ArgumentNullException(nameof(targetDirectory));

            if (!Directory.Exists(targetDirectory))
            {
                try
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                catch (IOException ex)
                {
                    throw new ArgumentException($"Failed to create target directory '{targetDirectory}'.", nameof(targetDirectory), ex);
                }
            }

            // String.Equals is an exact ordinal match here, so a path naming the root differently,
            // for example with a trailing backslash, takes the clone branch.
            if (content.RootDirectory.Equals(targetDirectory))
            {
                //just reset
                m_gitWrapper.ResetTo(revision.Id);
            }
            else
            {
                m_gitWrapper.CloneTo(revision.Id, targetDirectory);
            }
        }

        /// <summary>
        /// The message is built from name and description and committed. The commit that Commit
        /// returns is then parsed back, so the returned Revision carries Git's id and time.
        /// </summary>
        public Revision SavesCurrentStateAsRevision(IContent content, string name, string description = null)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            return GitRevisionTranslator.TranslateGitLogToRevision(
                commit: m_gitWrapper.Commit(
                    sComment: GitRevisionTranslator.TranslateRevisionToGitCommitMessage(name, description)
                )
            );
        }

        private readonly IGitWrapper m_gitWrapper = null;
    }

    /// <summary>
    /// Message format is "Backup Name:&lt;name&gt;Comment:&lt;description&gt;", with no separators
    /// between the parts.
    /// </summary>
    internal static class GitRevisionTranslator
    {
        private const string NameTag = "Name:";
        private const string CommentTag = "Comment:";

        internal static IEnumerable<Revision> TranslateGitLogToRevisions(IEnumerable<IGitCommit> commits)
        {
            var revisions = new List<Revision>();
            foreach (var commit in commits)
            {
                Revision revision;
                try
                {
                    // An exception while parsing one commit drops only that commit; the remaining
                    // commits are still translated.
                    revision = TranslateGitLogToRevision(commit);
                }
                catch (Exception)
                {
                    continue;
                }

                if (revision != null)
                {
                    revisions.Add(revision);
                }
            }

            return revisions;
        }

        internal static Revision TranslateGitLogToRevision(IGitCommit commit)
        {
            var id = commit.Id;
            var creationTime = commit.Time;

            // Commits without the name tag map to null and are not treated as revisions.
            var nameStart = commit.Comment.IndexOf(NameTag);
            if (nameStart < 0) return null;
            nameStart += NameTag.Length;

            // The name runs from just after Name: up to the next Comment:. If Comment: is missing,
            // IndexOf gives -1, the length turns negative and Substring throws. Example: "Backup
            // Name:WeeklyComment: done " gives the name "Weekly" and the description "done"; the
            // name is not trimmed, the description is.
            var nameLength = commit.Comment.IndexOf(CommentTag, nameStart) - nameStart;
            var name = commit.Comment.Substring(nameStart, nameLength);

            var descriptionStart = commit.Comment.IndexOf(CommentTag) + CommentTag.Length;
            var description = commit.Comment.Substring(descriptionStart).Trim();

            return new Revision(id, name, creationTime, description);
        }

        internal static string TranslateRevisionToGitCommitMessage(string name, string description)
        {
            // A null description becomes an empty string, so the Comment: tag is always present
            // and the message parses back.
            return "Backup " + NameTag + name + CommentTag + (description ?? string.Empty);
        }
    }
}
