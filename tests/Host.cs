using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Archiver.Domain;
using Archiver.Modules;
using Archiver.Util;

using ClrLib;

using weldavik.bridge;
using weldavik.bridge.csharp;
using weldavik.module.archiver;

namespace Archiver.Tests
{
    /// <summary>
    /// What the host does for the module: folders, texts and git beside the program (RevCtrl/bin/git.exe).
    /// </summary>
    internal static class Host
    {
        internal static readonly string ExeDirectory = Path.GetDirectoryName(typeof(Host).Assembly.Location);

        internal static readonly ILocalization Localization = new Localization(Path.Combine(ExeDirectory, "Archiver.en.txt"));

        internal static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "archiver-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static Directories NewDirectories(string project)
        {
            return new Directories(project, NewFolder(), Path.Combine(ExeDirectory, "Configurations"), ExeDirectory, ExeDirectory);
        }

        /// <summary>
        /// For tests below the module: the git path that the module's start sets.
        /// </summary>
        internal static void Configure()
        {
            var directories = NewDirectories(NewFolder());
            Configuration.Instance.PATH_TO_GIT_EXE = new GitLocation(new FileSystem(), directories).PathToGitExe;
        }
    }

    /// <summary>
    /// The host's side of the bridge: it records what it was asked to do.
    /// </summary>
    internal class Bridge : ArchiverNetInterface
    {
        internal readonly List<string> Calls = new List<string>();

        public void openHelp() { Calls.Add("openHelp"); }
        public void closeProject() { Calls.Add("closeProject"); }
        public void openProject() { Calls.Add("openProject"); }
        public void saveFiles() { Calls.Add("saveFiles"); }
    }

    /// <summary>
    /// A module started on a new project folder as the host starts it.
    /// </summary>
    internal class Started
    {
        internal readonly string Project;
        internal readonly string RegistryKey;
        internal readonly ArchiverModule Module = new ArchiverModule();
        internal readonly Bridge Bridge = new Bridge();

        internal Started(string project = null, string registryKey = null)
        {
            Project = project ?? Host.NewFolder();
            RegistryKey = registryKey ?? @"Software\WeldavikTests\" + Guid.NewGuid().ToString("N");
            Module.StartAutomaticBackups(Host.NewDirectories(Project), Host.Localization, RegistryKey);
        }

        /// <summary>
        /// Until the automatic backup that the module runs on a thread of its own has ended.
        /// </summary>
        internal void WaitForBackup()
        {
            var plugin = (BackupPlugin)typeof(ArchiverModule).GetField("m_backupPlugin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Module);
            for (int i = 0; i < 600 && plugin.m_boArchivingInProgress; i++) Thread.Sleep(100);
        }

        internal string File(string name) { return Path.Combine(Project, name); }

        internal List<Revision> Revisions()
        {
            return new Archiver.Impl.Domain.Content(Project).Revisions.ToList();
        }
    }

    /// <summary>
    /// Drives modal dialogs: a timer gives the top-most open form to each step in turn; a step
    /// answers what to do with it, or null to wait. After a minute the open forms are closed.
    /// </summary>
    internal static class Ui
    {
        internal static bool Drive(Action show, params Func<Form, Action>[] steps)
        {
            int next = 0;
            var watch = Stopwatch.StartNew();
            using (var timer = new System.Windows.Forms.Timer { Interval = 250 })
            {
                timer.Tick += (sender, e) =>
                {
                    var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (top == null) return;
                    if (watch.Elapsed > TimeSpan.FromMinutes(1)) { top.Close(); return; }
                    var act = next < steps.Length ? steps[next](top) : null;
                    if (act == null) return;
                    next++;
                    // Posted: a tick that opens a modal dialog would hold up the next ticks.
                    top.BeginInvoke(act);
                };
                timer.Start();
                show();
            }
            return next == steps.Length;
        }

        internal static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        internal static Func<Form, Action> Click<TForm>(string button, Action<TForm> before = null) where TForm : Form
        {
            return form => form is TForm ? () => { before?.Invoke((TForm)form); Find<Button>(form, button).PerformClick(); } : (Action)null;
        }

        /// <summary>
        /// Answers a message box, one whose caption is given or any.
        /// </summary>
        internal static Func<Form, Action> Answer(DialogResult result, string caption = null)
        {
            return form => form.GetType().Name == "MessageBoxForm" && (caption == null || form.Text == caption)
                ? () => { form.DialogResult = result; } : (Action)null;
        }
    }
}
