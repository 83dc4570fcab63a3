// Stand-in for the host CAD program: it starts ArchiverModule on a project folder and offers what
// the host offers the module's user. It holds no open documents: what the module asks of it through
// the bridge only shows in the status line.
using System;
using System.IO;
using System.Windows.Forms;

using weldavik.bridge;
using weldavik.bridge.csharp;
using weldavik.module.archiver;

namespace WeldavikHost
{
    public class HostForm : Form, ArchiverNetInterface
    {
        private readonly ArchiverModule m_module;
        private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
        private readonly TextBox m_name = new TextBox { Width = 300 };
        private readonly TextBox m_description = new TextBox { Width = 300 };
        private readonly Label m_status = new Label { AutoSize = true };

        public HostForm(ArchiverModule module, string sProject)
        {
            m_module = module;
            Text = "Weldavik host stand-in: " + sProject;
            Width = 340;
            Height = 360;
            Controls.Add(m_panel);
            vAddButton("Archiver...", () => m_module.AutomaticBackupsUI(this));
            vAddButton("Save", () => { saveFiles(); m_module.AutoBackup(false); });
            vAddButton("Back up now", () => m_module.AutoBackup(true));
            m_panel.Controls.Add(new Label { Text = "Name" });
            m_panel.Controls.Add(m_name);
            m_panel.Controls.Add(new Label { Text = "Description" });
            m_panel.Controls.Add(m_description);
            vAddButton("Save version", () => m_module.DoBackup(m_name.Text, m_description.Text));
            vAddButton("Copy files into project...", () => m_module.CopyFilesIntoProjectDirectory());
            m_panel.Controls.Add(m_status);
        }

        public void openHelp() { vStatus("open the help"); }

        public void closeProject() { vStatus("close the project"); }

        public void openProject() { vStatus("open the project"); }

        public void saveFiles() { vStatus("save the files"); }

        private void vStatus(string sWhat)
        {
            m_status.Text = $"{DateTime.Now:HH:mm:ss} asked to {sWhat}";
        }

        private void vAddButton(string sText, Action action)
        {
            var button = new Button { Text = sText, Width = 300 };
            button.Click += (sender, e) => action();
            m_panel.Controls.Add(button);
        }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !Directory.Exists(args[0]) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: ./start.sh PROJECT_DIR USER_DIR (both folders must exist)");
                return 2;
            }

            // Git ships beside the program, in RevCtrl/bin; the configurations folder holds Archiver/archiver.ignore.
            var sExe = AppDomain.CurrentDomain.BaseDirectory;
            var directories = new Directories(Path.GetFullPath(args[0]), Path.GetFullPath(args[1]), Path.Combine(sExe, "Configurations"), sExe, sExe);
            var module = new ArchiverModule();
            module.StartAutomaticBackups(directories, new Localization(Path.Combine(sExe, "Archiver.en.txt")), @"Software\Weldavik");
            Application.Run(new HostForm(module, args[0]));
            return 0;
        }
    }
}
