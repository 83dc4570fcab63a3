/*
 * Tests the module's start and settings dialog on a new project, a missing project folder and a
 * missing user folder, and tests restoring an older revision from the dialog.
 * ProjectWithTwoRevisions gives the restore tests their starting point. RestoreTheOlderRevision
 * drives the dialog steps they share, and each test adds its own answers to the message boxes that
 * follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using Archiver.Impl.Domain;
using Archiver.UI;

using weldavik.module.archiver;

using Xunit;

namespace Archiver.Tests
{
    public class PluginTests
    {
        [Fact]
        public void StartOnAProjectWithoutRevisionsMakesOneAutobackup()
        {
            var started = new Started();

            // The start alone gives a new project exactly one revision, named Autobackup.
            Assert.Equal(new[] { "Autobackup" }, started.Revisions().Select(r => r.Name));
        }

        [Fact]
        public void StartOnAMissingProjectMakesNoRevisionAndLaterBackupsDoNothing()
        {
            // The missing folder is never created, so the module starts on a project folder that
            // does not exist.
            var project = Path.Combine(Host.NewFolder(), "missing");
            // On a thread of its own, so that no stack holds the module when it is finalized.
            var thread = new Thread(() => StartAndBackUpOnMissingProject(project));
            thread.Start();
            thread.Join();
            // Collecting and waiting for finalizers means the dropped module's finalization has
            // run before the folder is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Start, DoBackup, AutoBackup and finalization together leave the missing folder
            // uncreated.
            Assert.False(Directory.Exists(project));
        }

        /// <summary>
        /// NoInlining keeps the Started object in this method's own frame, so nothing holds it once
        /// the thread returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartAndBackUpOnMissingProject(string project)
        {
            var started = new Started(project);
            started.Module.DoBackup("named", "a description");
            started.Module.AutoBackup(true);
        }

        [Fact]
        public void StartWithAMissingUserFolderAndTheSettingsDialogThrowNothingToTheHost()
        {
            var project = Host.NewFolder();
            var directories = Host.NewDirectories(project);
            // Single() also asserts that Directories lists exactly one user folder, the one
            // removed here.
            Directory.Delete(directories.userDirectories().Single());
            var module = new ArchiverModule();

            module.StartAutomaticBackups(directories, Host.Localization, @"Software\WeldavikTests\" + Guid.NewGuid().ToString("N"));
            module.AutomaticBackupsUI(new Bridge());

            // Both calls above returned without throwing, and no git repository was made in the
            // project.
            Assert.False(Directory.Exists(Path.Combine(project, ".git")));
        }

        /// <summary>
        /// A project with plan.dwg "first" (the start's Autobackup), then plan.dwg "second" and
        /// added.dxf (revision "two").
        /// </summary>
        private static Started ProjectWithTwoRevisions()
        {
            var project = Host.NewFolder();
            File.WriteAllText(Path.Combine(project, "plan.dwg"), "first");
            var started = new Started(project);
            File.WriteAllText(started.File("plan.dwg"), "second");
            File.WriteAllText(started.File("added.dxf"), "later");
            started.Module.DoBackup("two", "");
            return started;
        }

        /// <summary>
        /// The user picks the older revision in the dialog, confirms, then gives the answers.
        /// </summary>
        private static void RestoreTheOlderRevision(Started started, string button, params Func<Form, Action>[] answers)
        {
            // Steps run in this order: click the given button on the settings dialog, select the
            // older revision and press OK, and answer Yes to the confirm box found by its
            // localized caption. The caller's answers come next, and closing the settings dialog
            // comes last.
            Assert.True(Ui.Drive(() => started.Module.AutomaticBackupsUI(started.Bridge), new[] {
                Ui.Click<AutomaticBackupsUI>(button),
                Ui.Click<SelectRevisionUI>("ok", form =>
                {
                    var grid = Ui.Find<DataGridView>(form, "dataGridView1");
                    // The list is newest first: row 0 is revision "two" and row 1 is the start's
                    // Autobackup holding plan.dwg "first".
                    grid.CurrentCell = grid.Rows[1].Cells[0];
                }),
                Ui.Answer(DialogResult.Yes, Host.Localization.localize("Archiver", "MessageBox_ConfirmRestore")) }
                .Concat(answers).Concat(new[] { Ui.Click<AutomaticBackupsUI>("close") }).ToArray()));
        }

        [Fact]
        public void RestoringAnOlderRevisionBringsItsFilesBackIntoTheProject()
        {
            var started = ProjectWithTwoRevisions();
            // Read-only, as Mono reports it to a user other than root.
            File.SetAttributes(started.File("added.dxf"), FileAttributes.ReadOnly);
            // The extra answer is OK to the message box that follows the restore.
            RestoreTheOlderRevision(started, "restoreRevisionButton", Ui.Answer(DialogResult.OK));

            Assert.Equal("first", File.ReadAllText(started.File("plan.dwg")));
            // added.dxf, read-only though it was, is gone, since the older revision did not have
            // it.
            Assert.False(File.Exists(started.File("added.dxf")));
            // After the restore, the newest revision is named Restore.
            Assert.Equal("Restore", started.Revisions().First().Name);
            // The host is asked once to close the project and then once to reopen it.
            Assert.Equal(new[] { "closeProject", "openProject" }, started.Bridge.Calls);
        }

        [Fact]
        public void ARestoreCancelledOverALockedFileChangesNothingAndSaysItFailed()
        {
            var started = ProjectWithTwoRevisions();
            var revisions = started.Revisions().Count;
            string told = null;
            // The exclusive handle on plan.dwg is held for the whole dialog run, so the restore
            // cannot replace it.
            using (File.Open(started.File("plan.dwg"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Cancel goes to the first message box that comes up; the step after it reads the
                // text of the next message box and closes that box with OK.
                RestoreTheOlderRevision(started, "restoreRevisionButton",
                    Ui.Answer(DialogResult.Cancel),
                    // Mono's message box keeps its text in msgbox_text.
                    form => form.GetType().Name == "MessageBoxForm" ? () =>
                    {
                        told = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                        form.DialogResult = DialogResult.OK;
                    } : (Action)null);
            }

            // The second message box is the localized restore-failure message.
            Assert.Equal(Host.Localization.localize("Archiver", "MessageBox_FailedToRestoreProject"), told);
            Assert.Equal("second", File.ReadAllText(started.File("plan.dwg")));
            Assert.True(File.Exists(started.File("added.dxf")));
            // The cancelled restore adds no revision and leaves both files as they were, yet the
            // project is still closed and reopened.
            Assert.Equal(revisions, started.Revisions().Count);
            Assert.Equal(new[] { "closeProject", "openProject" }, started.Bridge.Calls);
        }

        [Fact]
        public void RestoringIntoASubFolderLeavesTheProjectAlone()
        {
            var started = ProjectWithTwoRevisions();
            // restoreIntoButton writes the older revision into a new folder under backup in the
            // project, not over the project's files.
            RestoreTheOlderRevision(started, "restoreIntoButton", Ui.Answer(DialogResult.OK));

            var restored = Directory.GetDirectories(started.File("backup")).Single();
            Assert.Equal("first", File.ReadAllText(Path.Combine(restored, "plan.dwg")));
            Assert.False(File.Exists(Path.Combine(restored, "added.dxf")));
            // The restored folder holds the revision's files without a .git folder, while the
            // project's plan.dwg and newest revision stay unchanged.
            Assert.False(Directory.Exists(Path.Combine(restored, ".git")));
            Assert.Equal("second", File.ReadAllText(started.File("plan.dwg")));
            Assert.Equal("two", started.Revisions().First().Name);

            // The ignore file keeps the restored folder out of the next revision.
            started.Module.DoBackup("three", "");
            var copy = Host.NewFolder();
            // Reverting revision "three" into a fresh folder shows what it stored: plan.dwg, but
            // no backup folder.
            new Content(started.Project).RevertInto(started.Revisions().First(), copy);
            Assert.True(File.Exists(Path.Combine(copy, "plan.dwg")));
            Assert.False(Directory.Exists(Path.Combine(copy, "backup")));
        }
    }
}
