/*
 * Tests the module through the entry points the host calls. It covers forced and save-time
 * automatic backups and named backups, and the automatic-backup switch kept in the current user's
 * registry across starts. It also covers copying files into the project through the open-file
 * dialog, zip files included.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

using Archiver.UI;

using ClrLib.OS.Registry.Impl;

using Xunit;

namespace Archiver.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void BackupsAreMadeAsTheHostAsksForThem()
        {
            var started = new Started();

            // The start has already made one Autobackup, so the forced backup gives the second.
            started.Module.AutoBackup(true);
            started.WaitForBackup();
            Assert.Equal(new[] { "Autobackup", "Autobackup" }, started.Revisions().Select(r => r.Name));

            // Within an hour of the last revision a save makes none.
            started.Module.AutoBackup(false);
            started.WaitForBackup();
            Assert.Equal(2, started.Revisions().Count);

            // DoBackup is read back at once with no wait, and the named revision comes first.
            started.Module.DoBackup("Plans sent", "to the client");
            var revisions = started.Revisions();
            Assert.Equal(3, revisions.Count);
            Assert.Equal("Plans sent", revisions[0].Name);
            Assert.Equal("to the client", revisions[0].Description);
        }

        [Fact]
        public void AutomaticBackupsTurnedOffInTheSettingsDialogStayOff()
        {
            var started = new Started();

            // Unticking backupCheck and closing writes the text False as RunAutomaticBackup under
            // the MelvoRio subkey of the module's registry key.
            Assert.True(Ui.Drive(() => started.Module.AutomaticBackupsUI(started.Bridge),
                Ui.Click<AutomaticBackupsUI>("close", form => Ui.Find<CheckBox>(form, "backupCheck").Checked = false)));
            Assert.Equal("False", RegistryUtils.GetFromCurrentUser(started.RegistryKey + @"\MelvoRio", "RunAutomaticBackup"));

            // A second start on the same registry key but a new project folder reads the setting
            // back: it makes no start Autobackup, and DoBackup stores nothing either.
            var restarted = new Started(registryKey: started.RegistryKey);
            restarted.Module.DoBackup("Plans sent", "");
            Assert.Empty(restarted.Revisions());
        }

        /// <summary>
        /// Picks the file in Mono's open file dialog, then answers the message that tells the outcome.
        /// </summary>
        private static void CopyIntoProject(Started started, string file)
        {
            // The open-file dialog is known by its localized title; its editable file-name combo
            // box, matched by exact type, gets the path before Open is clicked.
            Assert.True(Ui.Drive(() => started.Module.CopyFilesIntoProjectDirectory(),
                form => form.Text == Host.Localization.localize("Archiver", "Dialog_Title_SelectFileCopyToProjectDir") ? () =>
                {
                    form.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    form.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                } : (Action)null,
                Ui.Answer(DialogResult.OK)));
        }

        [Fact]
        public void FilesAreCopiedIntoTheProjectAndZipFilesExtracted()
        {
            var started = new Started();
            var source = Host.NewFolder();
            var plan = Path.Combine(source, "plan.dwg");
            File.WriteAllText(plan, "drawing");
            Directory.CreateDirectory(Path.Combine(source, "sheets"));
            File.WriteAllText(Path.Combine(source, "sheets", "a.pdf"), "sheet");
            var zip = Path.Combine(Host.NewFolder(), "sheets.zip");
            // The zip holds plan.dwg and sheets/a.pdf, so extracting it puts sheets/a.pdf into the
            // project.
            ZipFile.CreateFromDirectory(Path.Combine(source), zip);

            CopyIntoProject(started, plan);
            CopyIntoProject(started, plan);
            CopyIntoProject(started, zip);

            // After plan.dwg is copied twice and the zip is extracted, plan.dwg keeps its content,
            // and exactly one renamed copy sits beside it: plan_ followed by eight digits, an
            // underscore and four digits.
            Assert.Equal("drawing", File.ReadAllText(started.File("plan.dwg")));
            var copy = Path.GetFileName(Directory.GetFiles(started.Project, "plan_*.dwg").Single());
            Assert.Matches(@"^plan_\d{8}_\d{4}\.dwg$", copy);
            Assert.Equal("sheet", File.ReadAllText(Path.Combine(started.Project, "sheets", "a.pdf")));
        }
    }
}
