/*
 * Drives the settings dialog and its store-revision dialog. The test checks that a manual revision
 * keeps the name and comment typed in, that OK with an empty name stores nothing, and that the
 * name box is empty when the dialog opens again.
 */
using System.Windows.Forms;
using System.Linq;

using Archiver.UI;

using Xunit;

namespace Archiver.Tests
{
    public class ManualBackupUITests
    {
        [Fact]
        public void StoringARevisionFromTheSettingsDialogKeepsItsNameAndComment()
        {
            var started = new Started();
            string nameOnReopen = null;

            // Steps are taken in order by whichever form is on top, so the filled-in OK acts on
            // the same store dialog that refused the empty name.
            Assert.True(Ui.Drive(() => started.Module.AutomaticBackupsUI(started.Bridge),
                Ui.Click<AutomaticBackupsUI>("storeRevisionButton"),
                // Without a name nothing is stored and the dialog stays open.
                Ui.Click<ManualBackupUI>("ok"),
                Ui.Click<ManualBackupUI>("ok", form =>
                {
                    Ui.Find<TextBox>(form, "nameTextBox").Text = "Plans sent";
                    Ui.Find<TextBox>(form, "commentTextBox").Text = "to the client";
                }),
                Ui.Click<AutomaticBackupsUI>("storeRevisionButton"),
                Ui.Click<ManualBackupUI>("cancel", form => nameOnReopen = Ui.Find<TextBox>(form, "nameTextBox").Text),
                Ui.Click<AutomaticBackupsUI>("close")));

            var revisions = started.Revisions();
            // Newest first: the revision typed in precedes the Autobackup made at start.
            Assert.Equal(new[] { "Plans sent", "Autobackup" }, revisions.Select(r => r.Name));
            Assert.Equal("to the client", revisions[0].Description);
            Assert.Equal(new[] { "saveFiles", "saveFiles" }, started.Bridge.Calls);
            // The reopened store dialog does not keep the name stored before.
            Assert.Equal("", nameOnReopen);
        }
    }
}
