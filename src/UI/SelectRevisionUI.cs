/*
 * Lets the user pick one revision from the git revision handler and confirm restoring it. The list
 * is filled on load and whenever the auto checkbox changes, optionally hiding revisions named
 * "Autobackup". OK asks for confirmation in a Yes/No box, adding a network line when requested.
 * Yes stores the row as SelectedRevision, and No turns the dialog result into Cancel. The title
 * starts empty and is set through SetDialogText, which accepts only the two localized restore
 * titles.
 */
namespace Archiver.UI {

  using System.Windows.Forms;
  using weldavik.bridge;

  /// <summary>
  /// Dialog for displaying revisions from a project.
  /// </summary>
  public class SelectRevisionUI : Form, Interface.ISelectRevisionUI {
    /// <summary>
    /// git instance for restoring.
    /// </summary>
    private Archiver.Modules.IDeprecatedGitRevisionHandling m_GitRevisionHandling;
    /// <summary>
    /// Localization.
    /// </summary>
    private ILocalization m_localization;
    /// <summary>
    /// When true, the confirmation message gets an extra localized line about the project directory
    /// being on the network.
    /// </summary>
    private bool m_RestoreFromNetwork;
    private ClrLib.System_wrappers.IWeldavikMessageBox m_MessageBox;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="deprecatedGitRevisionHandling">S.m_GitRevisionHandling.</param>
    /// <param name="localization">S.m_localization.</param>
    /// <param name="restoreFromNetwork">S.m_RestoreFromNetwork.</param>
    internal SelectRevisionUI(Archiver.Modules.IDeprecatedGitRevisionHandling deprecatedGitRevisionHandling
      , ILocalization localization, bool restoreFromNetwork) {
      if (deprecatedGitRevisionHandling == null) {
        throw new System.ArgumentNullException("deprecatedGitRevisionHandling");
      }
      if (localization == null) {
        throw new System.ArgumentNullException("localization");
      }

      InitializeComponent();

      m_GitRevisionHandling = deprecatedGitRevisionHandling;
      m_localization = localization;
      m_RestoreFromNetwork = restoreFromNetwork;
      // Each picker creates its own message box wrapper for the confirmation prompt.
      m_MessageBox = new ClrLib.WeldavikMessageBox();

      // The caption stays empty until SetDialogText supplies one of the two allowed titles.
      Text = string.Empty;

      label1.Text = localization.localize("Archiver", "Dialog_Label_SelectRevision");
      showAutoCheckbox.Text = m_localization.localize("Archiver", "Dialog_Checkbox_ShowCreatedBackups");
      dateDataGridViewTextBoxColumn.HeaderText = m_localization.localize("Archiver", "Dialog_GridHeader_Date");
      nameDataGridViewTextBoxColumn.HeaderText = m_localization.localize("Archiver", "Dialog_GridHeader_Name");
      commentDataGridViewTextBoxColumn.HeaderText = m_localization.localize("Archiver", "Dialog_GridHeader_Comment");
      ok.Text = m_localization.localize("Archiver", "Dialog_Button_Ok");
      cancel.Text = m_localization.localize("Archiver", "Dialog_Button_Cancel");
    }

    protected override void OnLoad(System.EventArgs e) {
      base.OnLoad(e);

      // Fills the grid from the handler when the form loads.
      vUpdateList();
    }

    /// <summary>
    /// Delegate for button: Ok. Returns the selected revision.
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void ok_Click(object sender, System.EventArgs e) {
      // Current is the item the binding source points at; the cast yields null when the list is
      // empty.
      Archiver.Domain.Revision   rev = m_revisionBindingSource.Current as Archiver.Domain.Revision;

      if (rev != null) {
        string message = m_localization.localize("Archiver", "MessageBox_DoYouReallyWantToRestore");
        // The network line is appended after a newline, so it appears below the main question.
        if (m_RestoreFromNetwork) {
          message = string.Concat(message, "\n", m_localization.localize("Archiver", "MessageBox_ProjectDirIsInNetwork"));
        }
        // The ok button's DialogResult is OK, so after Yes the dialog closes with OK and the
        // caller reads SelectedRevision.
        if (m_MessageBox.Show(message, m_localization.localize("Archiver", "MessageBox_ConfirmRestore"), MessageBoxButtons.YesNo) == DialogResult.Yes) {
          SelectedRevision = rev;
        } else {
          // Overriding the result to Cancel makes callers treat No like the cancel button.
          DialogResult = DialogResult.Cancel;
        }
      }
    }

    /// <summary>
    /// Delegate for checkbox of the "auto" - revision.
    /// </summary>
    /// <param name="sender">Sender parameter.</param>
    /// <param name="e">Event arguments.</param>
    private void showAutoCheckbox_CheckedChanged(object sender, System.EventArgs e) {
      vUpdateList();
    }

    /// <summary>
    /// Update the revision list.
    /// </summary>
    private void vUpdateList() {
      // Cleared first so that each call rebuilds the list rather than appending to it.
      m_revisionBindingSource.Clear();
      // Revisions keep the handler's order; the grid columns bind to CreationTime, Name and
      // Description.
      foreach (Archiver.Domain.Revision rev in m_GitRevisionHandling.GetAllRevisions()) {
        // Checked, the initial state, shows every revision; unchecked drops only those whose Name
        // is exactly "Autobackup", compared case-sensitively, so e.g. "autobackup" stays visible.
        if (showAutoCheckbox.Checked){
          m_revisionBindingSource.Add(rev);
        } else {
          // the manual entries are not concerned by the auto-checkbox / only Name = "Autobackup" entries are.
          if (rev.Name != "Autobackup") {
            m_revisionBindingSource.Add(rev); 
          }
        }
      }
    }

    /// <summary>
    /// Gets the selected revision, or null if cancel was clicked.
    /// </summary>
    public Archiver.Domain.Revision SelectedRevision {
      // Set only in ok_Click after the user confirms with Yes.
      get;
      private set;
    }



    /// <summary>
    /// Sets the text of the dialog. Just invoke this method, before displaying the dialog.
    /// </summary>
    /// <param name="sDialogText">Dialog text.</param>
    public void SetDialogText(string sDialogText) {
      if (sDialogText == null) {
        throw new System.ArgumentNullException("sDialogText");
      }
      // Uses ordinal comparison against the current localizations, so the text must match exactly;
      // e.g. a title with a trailing space throws.
      if (!sDialogText.Equals(m_localization.localize("Archiver", "Dialog_Title_Restore"))
        && !sDialogText.Equals(m_localization.localize("Archiver", "Dialog_Title_RestoreIntoArchive"))) {
        throw new System.ArgumentException(string.Format("Value has to be '{0}' or '{1}'.", m_localization.localize("Archiver", "Dialog_Title_Restore"), m_localization.localize("Archiver", "Dialog_Title_RestoreIntoArchive")), "sDialogText");
      }

      Text = sDialogText;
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
      this.components = new System.ComponentModel.Container();
      this.ok = new System.Windows.Forms.Button();
      this.cancel = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.dateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.commentDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_revisionBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.showAutoCheckbox = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_revisionBindingSource)).BeginInit();
      this.SuspendLayout();
      // 
      // ok
      // 
      this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.ok.Location = new System.Drawing.Point(240, 230);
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
      this.cancel.Location = new System.Drawing.Point(321, 230);
      this.cancel.Name = "cancel";
      this.cancel.Size = new System.Drawing.Size(75, 23);
      this.cancel.TabIndex = 3;
      this.cancel.Text = "Cancel";
      this.cancel.UseVisualStyleBackColor = true;
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.label1.Location = new System.Drawing.Point(12, 9);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(395, 14);
      this.label1.TabIndex = 4;
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;
      this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGridView1.AutoGenerateColumns = false;
      this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dateDataGridViewTextBoxColumn,
            this.nameDataGridViewTextBoxColumn,
            this.commentDataGridViewTextBoxColumn});
      this.dataGridView1.DataSource = this.m_revisionBindingSource;
      this.dataGridView1.Location = new System.Drawing.Point(12, 56);
      this.dataGridView1.MultiSelect = false;
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.ReadOnly = true;
      this.dataGridView1.RowHeadersVisible = false;
      this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.dataGridView1.Size = new System.Drawing.Size(384, 168);
      this.dataGridView1.TabIndex = 1;
      // 
      // dateDataGridViewTextBoxColumn
      // 
      this.dateDataGridViewTextBoxColumn.DataPropertyName = "CreationTime";
      this.dateDataGridViewTextBoxColumn.HeaderText = "Date";
      this.dateDataGridViewTextBoxColumn.Name = "dateDataGridViewTextBoxColumn";
      this.dateDataGridViewTextBoxColumn.ReadOnly = true;
      // 
      // nameDataGridViewTextBoxColumn
      // 
      this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
      this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
      this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
      this.nameDataGridViewTextBoxColumn.ReadOnly = true;
      // 
      // commentDataGridViewTextBoxColumn
      // 
      this.commentDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.commentDataGridViewTextBoxColumn.DataPropertyName = "Description";
      this.commentDataGridViewTextBoxColumn.HeaderText = "Comment";
      this.commentDataGridViewTextBoxColumn.Name = "commentDataGridViewTextBoxColumn";
      this.commentDataGridViewTextBoxColumn.ReadOnly = true;
      // 
      // m_revisionBindingSource
      // 
      this.m_revisionBindingSource.DataSource = typeof(Archiver.Domain.Revision);
      // 
      // showAutoCheckbox
      // 
      this.showAutoCheckbox.AutoSize = true;
      this.showAutoCheckbox.Location = new System.Drawing.Point(15, 26);
      this.showAutoCheckbox.Name = "showAutoCheckbox";
      this.showAutoCheckbox.Size = new System.Drawing.Size(200, 17);
      this.showAutoCheckbox.TabIndex = 0;
      this.showAutoCheckbox.UseVisualStyleBackColor = true;
      this.showAutoCheckbox.Checked = true;
      this.showAutoCheckbox.CheckedChanged += new System.EventHandler(this.showAutoCheckbox_CheckedChanged);
      // 
      // SelectRevisionUI
      // 
      this.AcceptButton = this.ok;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancel;
      this.ClientSize = new System.Drawing.Size(408, 265);
      this.Controls.Add(this.showAutoCheckbox);
      this.Controls.Add(this.dataGridView1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cancel);
      this.Controls.Add(this.ok);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "SelectRevisionUI";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_revisionBindingSource)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// The <see cref="System.Windows.Forms.Button"/> for approve of the selected revision.
    /// </summary>
    private Button ok;
    private Button cancel;
    /// <summary>
    /// The <see cref="System.Windows.Forms.Label"/> for the current action: restore or store.
    /// </summary>
    private Label label1;
    /// <summary>
    /// The <see cref="System.Windows.Forms.DataGridView"/> which contains all revisions.
    /// </summary>
    private DataGridView dataGridView1;
    /// <summary>
    /// Holds the Revision objects shown in dataGridView1; its Current item is the revision ok_Click
    /// confirms.
    /// </summary>
    private System.Windows.Forms.BindingSource m_revisionBindingSource;
    private System.Windows.Forms.DataGridViewTextBoxColumn dateDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn commentDataGridViewTextBoxColumn;
    /// <summary>
    /// The <see cref="System.Windows.Forms.CheckBox"/> for automatic created backups.
    /// </summary>
    private CheckBox showAutoCheckbox;

    #endregion
  }
}
