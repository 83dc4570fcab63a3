// Stand-in for the maker's library ClrLib (served by no registry): wrappers of Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ClrLib.Interfaces;

namespace ClrLib.System_wrappers
{
    public interface IWeldavikMessageBox
    {
        DialogResult Show(string sText);
        DialogResult Show(string sText, string sCaption, MessageBoxButtons buttons);
    }

    public interface IWeldavikOpenFileDialog
    {
        bool Multiselect { get; set; }
        bool AddExtension { get; set; }
        string Filter { get; set; }
        string Title { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; set; }
        DialogResult ShowDialog();
    }

    public class WeldavikOpenFileDialog : IWeldavikOpenFileDialog
    {
        private readonly OpenFileDialog m_dialog = new OpenFileDialog();

        public bool Multiselect { get { return m_dialog.Multiselect; } set { m_dialog.Multiselect = value; } }
        public bool AddExtension { get { return m_dialog.AddExtension; } set { m_dialog.AddExtension = value; } }
        public string Filter { get { return m_dialog.Filter; } set { m_dialog.Filter = value; } }
        public string Title { get { return m_dialog.Title; } set { m_dialog.Title = value; } }
        public string InitialDirectory { get { return m_dialog.InitialDirectory; } set { m_dialog.InitialDirectory = value; } }
        public string FileName { get { return m_dialog.FileName; } set { m_dialog.FileName = value; } }

        public DialogResult ShowDialog()
        {
            return m_dialog.ShowDialog();
        }
    }

    /// <summary>
    /// Nothing of the folder dialog is called yet.
    /// </summary>
    public class WeldavikFolderBrowserDialog : IWeldavikFolderBrowserDialog
    {
    }
}

namespace ClrLib.Interfaces
{
    public interface IWeldavikFolderBrowserDialog
    {
    }

    /// <summary>
    /// Work done in steps: vDoPreWork, vDoWorkStep until NrStepsDone reaches NrStepsTotal, vDoPostWork.
    /// </summary>
    public interface IProgressBarController
    {
        int NrStepsTotal { get; }
        int NrStepsDone { get; }
        void vDoPreWork();
        void vDoWorkStep();
        void vDoPostWork();
        string sGetTextStep(int indexCurrentWorkPiece);
    }

    public interface IProgressBarUi
    {
        /// <summary>
        /// Shows the dialog modally while it runs the controller to its end.
        /// </summary>
        void vShowDialog(IProgressBarController controller);
    }
}

namespace ClrLib.Controls
{
    public class ProgressBarUi : Form, IProgressBarUi
    {
        private readonly ProgressBar m_progressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(360, 24) };
        private readonly Label m_label = new Label { Location = new Point(12, 10), Size = new Size(360, 20) };

        public ProgressBarUi(string sDialogTitle)
        {
            Text = sDialogTitle;
            ClientSize = new Size(384, 72);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(m_label);
            Controls.Add(m_progressBar);
        }

        public void vShowDialog(IProgressBarController controller)
        {
            Shown += (sender, e) =>
            {
                controller.vDoPreWork();
                m_progressBar.Maximum = controller.NrStepsTotal;
                int iDone = -1;
                // A step that does not advance NrStepsDone has failed: the work stops there.
                while (controller.NrStepsDone < controller.NrStepsTotal && controller.NrStepsDone > iDone)
                {
                    iDone = controller.NrStepsDone;
                    m_label.Text = controller.sGetTextStep(iDone);
                    m_progressBar.Value = iDone;
                    Refresh();
                    controller.vDoWorkStep();
                }
                controller.vDoPostWork();
                Close();
            };
            ShowDialog();
        }
    }
}

namespace ClrLib
{
    public class WindowsWrapper : IWin32Window
    {
        public WindowsWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public class WeldavikMessageBox : System_wrappers.IWeldavikMessageBox
    {
        public DialogResult Show(string sText)
        {
            return MessageBox.Show(sText);
        }

        public DialogResult Show(string sText, string sCaption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(sText, sCaption, buttons);
        }
    }

    public interface IWeldavikUIStore
    {
        void LoadFormData(Form form);
        void SetFormData(Form form);
        void Save();
    }

    /// <summary>
    /// Keeps the location of forms, one line "name=x,y" a form, in a file under the user path.
    /// </summary>
    public class WeldavikUIStore : IWeldavikUIStore
    {
        private readonly string m_sFile;
        private readonly Dictionary<string, Point> m_locations = new Dictionary<string, Point>();

        public WeldavikUIStore(string sUserPath)
        {
            m_sFile = Path.Combine(sUserPath, "WeldavikUIStore.txt");
            if (File.Exists(m_sFile))
            {
                foreach (var parts in File.ReadAllLines(m_sFile).Select(sLine => sLine.Split('=', ',')).Where(parts => parts.Length == 3))
                {
                    m_locations[parts[0]] = new Point(int.Parse(parts[1]), int.Parse(parts[2]));
                }
            }
        }

        public void LoadFormData(Form form)
        {
            Point location;
            if (m_locations.TryGetValue(form.Name, out location))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = location;
            }
        }

        public void SetFormData(Form form)
        {
            m_locations[form.Name] = form.Location;
        }

        public void Save()
        {
            File.WriteAllLines(m_sFile, m_locations.Select(pair => $"{pair.Key}={pair.Value.X},{pair.Value.Y}"));
        }
    }
}
