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
            Host.Configure();
            File.WriteAllText(Path.Combine(project, "plan.dwg"), "first");
            var content = new Content(project);
            var first = content.CreateRevision("one", "the first");
            File.WriteAllText(Path.Combine(project, "plan.dwg"), "second");
            File.WriteAllText(Path.Combine(project, "added.dxf"), "later");
            var second = content.CreateRevision("two");

            Assert.Equal(new[] { "two", "one" }, content.Revisions.Select(r => r.Name));
            Assert.Equal("the first", content.Revisions.Last().Description);
            Assert.Equal(second, content.Head);

            var target = Host.NewFolder();
            content.RevertInto(first, target);
            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "plan.dwg")));
            Assert.False(File.Exists(Path.Combine(target, "added.dxf")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(project, "plan.dwg")));
        }
    }
}
