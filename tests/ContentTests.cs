/*
 * Tests the project content layer and its revision type. Real revisions are made with git in
 * temporary folders and read back, git log entries are turned into revisions by the translator,
 * and revision equality is checked on its own.
 */
using System;
using System.IO;
using System.Linq;

using Archiver.Domain;
using Archiver.Impl.Domain;
using Archiver.Impl.Infrastructure;

using ClrLib.GIT.Intf;

using Xunit;

namespace Archiver.Tests
{
    public class ContentTests
    {
        [Fact]
        public void RevisionsOfAFolderAreListedNewestFirstAndRevertIntoGivesTheirFiles()
        {
            var project = Host.NewFolder();
            // Configure sets the git path that Content's git calls need, because this test starts
            // no module that would set it.
            Host.Configure();
            File.WriteAllText(Path.Combine(project, "plan.dwg"), "first");
            var content = new Content(project);
            var first = content.CreateRevision("one", "the first");
            File.WriteAllText(Path.Combine(project, "plan.dwg"), "second");
            File.WriteAllText(Path.Combine(project, "added.dxf"), "later");
            var second = content.CreateRevision("two");

            // Revisions lists newest first, so "two" precedes "one", and Last() is the first
            // revision, the one given a description.
            Assert.Equal(new[] { "two", "one" }, content.Revisions.Select(r => r.Name));
            Assert.Equal("the first", content.Revisions.Last().Description);
            Assert.Equal(second, content.Head);

            var target = Host.NewFolder();
            // RevertInto writes the first revision's files into a separate folder: added.dxf, made
            // later, is absent there, and the project's plan.dwg still reads "second".
            content.RevertInto(first, target);
            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "plan.dwg")));
            Assert.False(File.Exists(Path.Combine(target, "added.dxf")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(project, "plan.dwg")));
        }
    
        /// <summary>
        /// A fixed commit for the translator; Time is a constant so the test can check that
        /// CreationTime is taken from the commit.
        /// </summary>
        private class Commit : IGitCommit
        {
            internal Commit(string id, string comment) { Id = id; Comment = comment; }

            public string Id { get; }
            public DateTime Time { get; } = new DateTime(2026, 1, 5, 14, 32, 0);
            public string Comment { get; }
        }

        [Fact]
        public void OnlyCommitsWithNameAndCommentAreRevisions()
        {
            // Only b2's message is built by TranslateRevisionToGitCommitMessage; a1 has plain text
            // and c3 has a name part but no comment part, so the translator drops both.
            var revisions = GitRevisionTranslator.TranslateGitLogToRevisions(new[]
            {
                new Commit("a1", "Initial import"),
                new Commit("b2", GitRevisionTranslator.TranslateRevisionToGitCommitMessage("plan", "before review")),
                new Commit("c3", "Backup Name:no comment tag"),
            }).ToList();

            var revision = Assert.Single(revisions);
            Assert.Equal("b2", revision.Id);
            Assert.Equal("plan", revision.Name);
            Assert.Equal("before review", revision.Description);
            Assert.Equal(new DateTime(2026, 1, 5, 14, 32, 0), revision.CreationTime);
        }

        private class NamedRevision : Revision
        {
            /// <summary>
            /// Same id as a plain Revision but a different runtime type, so equality is shown to
            /// compare types as well.
            /// </summary>
            internal NamedRevision(string id) : base(id, "named", DateTime.Now) { }
        }

        [Fact]
        public void RevisionsAreTheSameByIdAndTypeAlone()
        {
            // sameId differs in name, time and description, yet it equals revision and gives the
            // same hash code.
            var revision = new Revision("a1", "plan", DateTime.Now, "one");
            var sameId = new Revision("a1", "other", DateTime.Now.AddDays(-1));

            Assert.True(revision.Equals(sameId));
            Assert.Equal(revision.GetHashCode(), sameId.GetHashCode());
            Assert.False(revision.Equals(new Revision("b2", "plan", DateTime.Now, "one")));
            Assert.False(revision.Equals(new NamedRevision("a1")));
            // Equals(null) returns false rather than throwing.
            Assert.False(revision.Equals(null));
        }
    }
}
