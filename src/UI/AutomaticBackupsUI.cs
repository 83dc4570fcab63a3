/*
 * Presents the backup dialog: an auto-backup checkbox plus buttons for manual store, full restore,
 * restore into a subfolder and help, each forwarding to an IBackup. The constructor checks its
 * arguments, localizes every caption and can disable the three revision buttons. On load it
 * creates the manual backup dialog and applies saved form data from a store under the backup's
 * user path. On closing it writes that data back, and Dispose also releases the manual backup
 * dialog.
 */
namespace Archiver.UI {
  using ClrLib.Interfaces;
  using weldavik.bridge;
  using System.Diagnostics;
  using System.Windows.Forms;

  /// <summary>
  /// Dialog for managing automatic created backups.
  /// </summary>
  public class AutomaticBackupsUI : Form, Interface.IAutomaticBackupsUI {
    /// <summary>
    /// Persists this form's window data under the backup's user directory; loaded in OnLoad and
    /// saved in OnFormClosing.
    /// </summary>
    private ClrLib.IWeldavikUIStore m_weldavikUIStore;

    /// <summary>
    /// Backup instance.
    /// </summary>
    private Modules.IBackup m_Backup;
    /// <summary>
    /// Localization.
    /// </summary>
    private ILocalization m_localization;
    /// <summary>
    /// WELDAVIK folder browser dialog.
    /// </summary>
    private IWeldavikFolderBrowserDialog m_WeldavikFolderBrowserDialog;

    /// <summary>
    /// Manual backup dialog, created in OnLoad and reused for every click on the store button;
    /// disposed together with this form.
    /// </summary>
    private Interface.IManualBackupUI m_ManualBackupUI;

    private static ClrLib.System_wrappers.IWeldavikMessageBox sMessageBox;
    private static bool sMessageBoxInitialized;
    private static object sLock_MessageBox = new object();

    private static ClrLib.System_wrappers.IWeldavikMessageBox GetMessageBoxSingleton () {
      if (!sMessageBoxInitialized || sMessageBox == null) {
        lock (sLock_MessageBox) {
          if (!sMessageBoxInitialized || sMessageBox == null) {
            sMessageBox = new ClrLib.WeldavikMessageBox();
            sMessageBoxInitialized = true;
          }
        }
      }

      return sMessageBox;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="localization">S.m_localization.</param>
    /// <param name="backup">S.m_Backup.</param>
    /// <param name="buttonsDisabled">Enable or disable buttons.</param>
    public AutomaticBackupsUI(ILocalization localization, Modules.IBackup backup, bool buttonsDisabled) {
      if (localization == null) {
        throw new System.ArgumentNullException("localization");
      }
      if (backup == null) {
        throw new System.ArgumentNullException("backup");
      }
      // The user path is required because the layout store below is built from it; empty or
      // whitespace-only paths are rejected before any control is created.
      if (string.IsNullOrWhiteSpace(backup.UserPath)) {
        throw new System.ArgumentException("Backup does not contain information about the user dir.", "backup");
      }

      InitializeComponent();

      m_Backup = backup;
      m_localization = localization;
      m_weldavikUIStore = new ClrLib.WeldavikUIStore(m_Backup.UserPath);
      m_WeldavikFolderBrowserDialog = new ClrLib.System_wrappers.WeldavikFolderBrowserDialog();

      // Assigning Checked here can raise backupCheck_CheckedChanged, which only writes the same
      // value back to m_Backup.
      backupCheck.Checked = m_Backup.boRunAutoRevision;
      // Only the three revision buttons are disabled; the auto-backup checkbox, close and help
      // stay usable.
      if (buttonsDisabled) {
        // For scenarios which not support revisioning (Campus etc.) the access to the git functions is disabled.
        restoreIntoButton.Enabled = false;
        restoreRevisionButton.Enabled = false;
        storeRevisionButton.Enabled = false;
      }
      groupBoxRevision.Text = m_localization.localize("Archiver", "Dialog_Group_LocalProjectBackupAndRestore");
      backupCheck.Text = m_localization.localize("Archiver", "Dialog_Checkbox_AutoWhenSaving");
      storeRevisionButton.Text = m_localization.localize("Archiver", "Dialog_Button_Store2");
      restoreRevisionButton.Text = m_localization.localize("Archiver", "Dialog_Button_Restore");
      restoreIntoButton.Text = m_localization.localize("Archiver", "Dialog_Button_RestoreInto");
      close.Text = m_localization.localize("Archiver", "Dialog_Button_Close");
      this.Text = m_localization.localize("Archiver", "Dialog_ArchiverHeader");
      helpButton.Text = m_localization.localize("Archiver", "Dialog_Button_Help");
    }

    protected override void OnLoad(System.EventArgs e) {
      base.OnLoad(e);

      // Built when the form loads, before any button can be clicked.
      m_ManualBackupUI = new UI.ManualBackupUI(m_Backup, m_localization);
      // Applies saved form data after base.OnLoad has run.
      m_weldavikUIStore.LoadFormData(this);

    }

    protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e) {
      base.OnFormClosing(e);

      // Runs on every closing, including the close button, whose DialogResult is OK; the current
      // form data is captured first and then saved.
      m_weldavikUIStore.SetFormData(this);
      m_weldavikUIStore.Save();
    }

    private void storeRevisionButton_Click(object sender, System.EventArgs e) {
      // The manual backup dialog's result is ignored here.
      m_ManualBackupUI.ShowDialog(new ClrLib.WindowsWrapper(Process.GetCurrentProcess().MainWindowHandle));
    }

    /// <summary>
    /// Restore a selected revision to repository.
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void restoreRevisionButton_Click(object sender, System.EventArgs e) {
      // vRestoreRevision shows its own picker and messages, and closes and reopens the project
      // itself.
      m_Backup.vRestoreRevision();
    }

    /// <summary>
    /// Restore a selected revision to subfolder.
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void restoreIntoButton_Click(object sender, System.EventArgs e) {
      // The true/false result is ignored; restoreToSubFolder already shows the success or failure
      // message.
      m_Backup.restoreToSubFolder();
    }

    private void helpButton_Click(object sender, System.EventArgs e) {
      m_Backup.ShowHelp();
    }

    /// <summary>
    /// Delegate for "automatic backup".
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void backupCheck_CheckedChanged(object sender, System.EventArgs e) {
      // Writes straight through to the backup object, so the option changes as soon as the box is
      // toggled, not when the dialog closes.
      m_Backup.boRunAutoRevision = backupCheck.Checked;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">Whether or not the resources are being disposed.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      // m_ManualBackupUI is typed as an interface and cast to Form to dispose it; it stays null if
      // the form was never loaded.
      if (disposing && (m_ManualBackupUI != null)) {
        ((Form)m_ManualBackupUI).Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.restoreRevisionButton = new System.Windows.Forms.Button();
      this.storeRevisionButton = new System.Windows.Forms.Button();
      this.close = new System.Windows.Forms.Button();
      this.groupBoxRevision = new System.Windows.Forms.GroupBox();
      this.restoreIntoButton = new System.Windows.Forms.Button();
      this.backupCheck = new System.Windows.Forms.CheckBox();
      this.helpButton = new System.Windows.Forms.Button();
      this.groupBoxRevision.SuspendLayout();
      this.SuspendLayout();
      // 
      // restoreRevisionButton
      // 
      this.restoreRevisionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.restoreRevisionButton.Location = new System.Drawing.Point(242, 83);
      this.restoreRevisionButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.restoreRevisionButton.Name = "restoreRevisionButton";
      this.restoreRevisionButton.Size = new System.Drawing.Size(220, 42);
      this.restoreRevisionButton.TabIndex = 2;
      this.restoreRevisionButton.UseVisualStyleBackColor = true;
      this.restoreRevisionButton.Click += new System.EventHandler(this.restoreRevisionButton_Click);
      // 
      // storeRevisionButton
      // 
      this.storeRevisionButton.Location = new System.Drawing.Point(11, 83);
      this.storeRevisionButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.storeRevisionButton.Name = "storeRevisionButton";
      this.storeRevisionButton.Size = new System.Drawing.Size(220, 42);
      this.storeRevisionButton.TabIndex = 1;
      this.storeRevisionButton.UseVisualStyleBackColor = true;
      this.storeRevisionButton.Click += new System.EventHandler(this.storeRevisionButton_Click);
      // 
      // close
      // 
      this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.close.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.close.Location = new System.Drawing.Point(449, 185);
      this.close.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.close.Name = "close";
      this.close.Size = new System.Drawing.Size(138, 42);
      this.close.TabIndex = 8;
      this.close.UseVisualStyleBackColor = true;
      // 
      // groupBoxRevision
      // 
      this.groupBoxRevision.Controls.Add(this.restoreIntoButton);
      this.groupBoxRevision.Controls.Add(this.backupCheck);
      this.groupBoxRevision.Controls.Add(this.restoreRevisionButton);
      this.groupBoxRevision.Controls.Add(this.storeRevisionButton);
      this.groupBoxRevision.Location = new System.Drawing.Point(22, 22);
      this.groupBoxRevision.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.groupBoxRevision.Name = "groupBoxRevision";
      this.groupBoxRevision.Padding = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.groupBoxRevision.Size = new System.Drawing.Size(713, 137);
      this.groupBoxRevision.TabIndex = 14;
      this.groupBoxRevision.TabStop = false;
      // 
      // restoreIntoButton
      // 
      this.restoreIntoButton.Location = new System.Drawing.Point(473, 83);
      this.restoreIntoButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.restoreIntoButton.Name = "restoreIntoButton";
      this.restoreIntoButton.Size = new System.Drawing.Size(220, 42);
      this.restoreIntoButton.TabIndex = 3;
      this.restoreIntoButton.UseVisualStyleBackColor = true;
      this.restoreIntoButton.Click += new System.EventHandler(this.restoreIntoButton_Click);
      // 
      // backupCheck
      // 
      this.backupCheck.AutoSize = true;
      this.backupCheck.Location = new System.Drawing.Point(17, 37);
      this.backupCheck.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.backupCheck.Name = "backupCheck";
      this.backupCheck.Size = new System.Drawing.Size(22, 21);
      this.backupCheck.TabIndex = 0;
      this.backupCheck.UseVisualStyleBackColor = true;
      this.backupCheck.CheckedChanged += new System.EventHandler(this.backupCheck_CheckedChanged);
      // 
      // helpButton
      // 
      this.helpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.helpButton.Location = new System.Drawing.Point(598, 185);
      this.helpButton.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.helpButton.Name = "helpButton";
      this.helpButton.Size = new System.Drawing.Size(138, 42);
      this.helpButton.TabIndex = 10;
      this.helpButton.UseVisualStyleBackColor = true;
      this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
      // 
      // AutomaticBackupsUI
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.ClientSize = new System.Drawing.Size(757, 250);
      this.Controls.Add(this.helpButton);
      this.Controls.Add(this.groupBoxRevision);
      this.Controls.Add(this.close);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AutomaticBackupsUI";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.groupBoxRevision.ResumeLayout(false);
      this.groupBoxRevision.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
    /// <summary>
    /// Button for revision restore action.
    /// </summary>
    private Button restoreRevisionButton;
    /// <summary>
    /// Button for revision store action.
    /// </summary>
    private Button storeRevisionButton;
    /// <summary>
    /// Button for closing this dialog.
    /// </summary>
    private Button close;
    /// <summary>
    /// Group with a <see cref="System.Windows.Forms.CheckBox"/> and to
    /// <see cref="System.Windows.Forms.Button"/> for actions restore and store.
    /// </summary>
    private GroupBox groupBoxRevision;
    /// <summary>
    /// <see cref="System.Windows.Forms.CheckBox"/> for activate / deactivate the automatic backup.
    /// </summary>
    private CheckBox backupCheck;
    private Button helpButton;
    private Button restoreIntoButton;
  }
}
