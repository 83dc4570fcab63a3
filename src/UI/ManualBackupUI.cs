namespace Archiver.UI {

  using System.Windows.Forms;
  using weldavik.bridge;

  /// <summary>
  /// Dialog for storing a revision under a name and a comment of the user's choice.
  /// </summary>
  public class ManualBackupUI : Form, Interface.IManualBackupUI {
    /// <summary>
    /// Backup instance.
    /// </summary>
    private Modules.IBackup m_Backup;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="backup">S.m_Backup.</param>
    /// <param name="localization">Localization.</param>
    public ManualBackupUI(Modules.IBackup backup, ILocalization localization) {
      if (backup == null) {
        throw new System.ArgumentNullException("backup");
      }
      if (localization == null) {
        throw new System.ArgumentNullException("localization");
      }

      InitializeComponent();

      m_Backup = backup;

      Text = localization.localize("Archiver", "Dialog_Button_Store2");
      nameLabel.Text = localization.localize("Archiver", "Dialog_GridHeader_Name");
      commentLabel.Text = localization.localize("Archiver", "Dialog_GridHeader_Comment");
      ok.Text = localization.localize("Archiver", "Dialog_Button_Ok");
      cancel.Text = localization.localize("Archiver", "Dialog_Button_Cancel");
    }

    /// <summary>
    /// The dialog is shown again and again: each time with empty fields.
    /// </summary>
    DialogResult Interface.IManualBackupUI.ShowDialog(IWin32Window owner) {
      nameTextBox.Text = string.Empty;
      commentTextBox.Text = string.Empty;
      return ShowDialog(owner);
    }

    /// <summary>
    /// Delegate for button: Ok. The dialog stays open when the backup fails, e.g. without a name.
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void ok_Click(object sender, System.EventArgs e) {
      // The host saves its open files first, without starting an automatic backup.
      m_Backup.vSaveProjectFilesForArchiving();
      if (m_Backup.boBackup(nameTextBox.Text, commentTextBox.Text)) {
        DialogResult = DialogResult.OK;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">Whether or not the resources are being disposed.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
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
      this.nameLabel = new System.Windows.Forms.Label();
      this.nameTextBox = new System.Windows.Forms.TextBox();
      this.commentLabel = new System.Windows.Forms.Label();
      this.commentTextBox = new System.Windows.Forms.TextBox();
      this.ok = new System.Windows.Forms.Button();
      this.cancel = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // nameLabel
      // 
      this.nameLabel.Location = new System.Drawing.Point(12, 9);
      this.nameLabel.Name = "nameLabel";
      this.nameLabel.Size = new System.Drawing.Size(384, 14);
      this.nameLabel.TabIndex = 4;
      // 
      // nameTextBox
      // 
      this.nameTextBox.Location = new System.Drawing.Point(12, 26);
      this.nameTextBox.Name = "nameTextBox";
      this.nameTextBox.Size = new System.Drawing.Size(384, 20);
      this.nameTextBox.TabIndex = 0;
      // 
      // commentLabel
      // 
      this.commentLabel.Location = new System.Drawing.Point(12, 56);
      this.commentLabel.Name = "commentLabel";
      this.commentLabel.Size = new System.Drawing.Size(384, 14);
      this.commentLabel.TabIndex = 5;
      // 
      // commentTextBox
      // 
      this.commentTextBox.Location = new System.Drawing.Point(12, 73);
      this.commentTextBox.Multiline = true;
      this.commentTextBox.Name = "commentTextBox";
      this.commentTextBox.Size = new System.Drawing.Size(384, 80);
      this.commentTextBox.TabIndex = 1;
      // 
      // ok
      // 
      this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.ok.Location = new System.Drawing.Point(240, 165);
      this.ok.Name = "ok";
      this.ok.Size = new System.Drawing.Size(75, 23);
      this.ok.TabIndex = 2;
      this.ok.Text = "OK";
      this.ok.UseVisualStyleBackColor = true;
      this.ok.Click += new System.EventHandler(this.ok_Click);
      // 
      // cancel
      // 
      this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancel.Location = new System.Drawing.Point(321, 165);
      this.cancel.Name = "cancel";
      this.cancel.Size = new System.Drawing.Size(75, 23);
      this.cancel.TabIndex = 3;
      this.cancel.Text = "Cancel";
      this.cancel.UseVisualStyleBackColor = true;
      // 
      // ManualBackupUI
      // 
      this.AcceptButton = this.ok;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancel;
      this.ClientSize = new System.Drawing.Size(408, 200);
      this.Controls.Add(this.nameLabel);
      this.Controls.Add(this.nameTextBox);
      this.Controls.Add(this.commentLabel);
      this.Controls.Add(this.commentTextBox);
      this.Controls.Add(this.cancel);
      this.Controls.Add(this.ok);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "ManualBackupUI";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private Label nameLabel;
    private TextBox nameTextBox;
    private Label commentLabel;
    private TextBox commentTextBox;
    private Button ok;
    private Button cancel;

    #endregion
  }
}
