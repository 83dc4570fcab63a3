/*
 * Drives automatic and manual backups of a project directory for the host application.
 * vStartAutomaticBackups must run first: it validates the user and project directories, points
 * logging at the user directory, builds the Backup manager, stores the Git path in Configuration,
 * reads the on/off settings from the registry, builds the revision handling and makes a first
 * autobackup when no revision exists. Only full success sets m_Initialized, which vAutoBackup and
 * vDoBackup require. Startup failures are recorded as codes in m_iErrorOnStart, and
 * vAutomaticBackupsUI turns them into a localized message instead of showing the settings dialog.
 * Helper objects are created lazily behind flag-and-lock getters whose flags ResetInstance clears,
 * and m_boArchivingInProgress keeps backups from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Archiver.Domain;
using Archiver.Impl.Domain;
using Archiver.Infrastructure;
using Archiver.UI;
using Archiver.UI.Interface;
using Archiver.Util;

using ClrLib;
using ClrLib.Interfaces;
using ClrLib.Logging.Impl;
using ClrLib.Logging.Intf;
using ClrLib.OS.Registry.Impl;
using ClrLib.System_wrappers;

using weldavik.bridge;
using weldavik.bridge.csharp;

namespace Archiver.Modules
{
    public class BackupPlugin : IDisposable
    {
        #region singleton
        /// <summary>
        /// Puts every field into its start state and creates the open-file dialog.
        /// vStartAutomaticBackups repeats this while m_ResetOnStartup is true, so a second start
        /// drops the state left by the first.
        /// </summary>
        public BackupPlugin()
        {
            ResetInstance();
        }

        /// <summary>
        /// Finalizer: Dispose(false) releases nothing managed. vSaveRegKey then saves the settings;
        /// it runs only when Dispose was never called.
        /// </summary>
        ~BackupPlugin()
        {
            Dispose(amICalledFromDispose: false);
            vSaveRegKey();
        }
        #endregion singleton

        #region fields
        private bool m_IAmDisposed = false;

        /// <summary>
        /// When true, each vStartAutomaticBackups call begins by running ResetInstance.
        /// </summary>
        private bool m_ResetOnStartup = true;

        private IBackup m_Backup = null;

        private string m_sRegKey = null;
        /// <summary>
        /// Set while a backup runs. vAutoBackup and vDoBackup both return without backing up while
        /// it is true, and each clears it when its backup ends, also after an exception.
        /// </summary>
        internal bool m_boArchivingInProgress = false;
        internal bool m_boTrackUser = false;

        internal ILocalization m_localization = null;
        internal ArchiverNetInterface m_archiverBridge = null;

        /// <summary>
        /// Startup error code: 0 means none, 3 means the Git path couldn't be read, and 2 means the
        /// revision handling couldn't be built. vAutomaticBackupsUI maps the nonzero values it
        /// knows to a message.
        /// </summary>
        internal int m_iErrorOnStart = 0;

        /// <summary>
        /// Set only at the very end of a successful vStartAutomaticBackups; until then vAutoBackup
        /// and vDoBackup do nothing.
        /// </summary>
        private bool m_Initialized = false;

        private IWeldavikOpenFileDialog m_OpenFileDialog = null;
        #endregion fields

        #region Log object
        private object m_Lock_Log = new object();

        private LoggerInterface m_logger = null;
        private bool m_LogInitialized = false;
        private string m_LogPath = null;
        private LogHelper<BackupPlugin> m_LogHelper = null;

        /// <summary>
        /// Throws InvalidOperationException until m_LogPath names an existing directory, so any
        /// logging before vStartAutomaticBackups sets that path fails. After that it opens
        /// MelvoRio.log in that directory.
        /// </summary>
        private LoggerInterface LogInstance
        {
            get
            {
                if (!m_LogInitialized || m_logger == null)
                {
                    lock (m_Lock_Log)
                    {
                        if (!m_LogInitialized || m_logger == null)
                        {
                            if (string.IsNullOrWhiteSpace(m_LogPath)
                                || !System.IO.Directory.Exists(m_LogPath))
                            {
                                throw new System.InvalidOperationException("No information available about Weldavik user directory.");
                            }

                            this.m_logger = new FileLogger(Path.Combine(m_LogPath, "MelvoRio.log"), 10000);
                            this.m_LogInitialized = true;
                        }
                    }
                }

                return this.m_logger;
            }
        }

        /// <summary>
        /// Built once over LogInstance and then reused, so its first use also needs m_LogPath.
        /// </summary>
        private LogHelper<BackupPlugin> LogHelper
        {
            get
            {
                if (this.m_LogHelper == null)
                {
                    this.m_LogHelper = new LogHelper<BackupPlugin>(LogInstance);
                }

                return this.m_LogHelper;
            }
        }
        #endregion Log object

        #region FileSystem object
        private object m_Lock_FileSystemInstance = new object();

        private IFileSystem m_FileSystem = null;
        private bool m_FileSystemInitialized = false;

        private IFileSystem FileSystemInstance
        {
            get
            {
                if (!m_FileSystemInitialized || m_FileSystem == null)
                {
                    lock (m_Lock_FileSystemInstance)
                    {
                        if (!m_FileSystemInitialized || m_FileSystem == null)
                        {
                            m_FileSystem = new FileSystem();
                            m_FileSystemInitialized = true;
                        }
                    }
                }

                return this.m_FileSystem;
            }
        }
        #endregion FileSystem object

        #region IWeldavikMessageBox instance
        private static object sLock_MessageBox = new object();
        private static bool sMessageBoxInitialized = false;
        private static IWeldavikMessageBox sMessageBox = null;

        /// <summary>
        /// The field is static, so all BackupPlugin objects share one message box. ResetInstance
        /// clears the static flag, so after each reset the next call creates a new one.
        /// </summary>
        private static IWeldavikMessageBox GetMessageBoxSingleton()
        {
            if (!sMessageBoxInitialized || sMessageBox == null)
            {
                lock (sLock_MessageBox)
                {
                    if (!sMessageBoxInitialized || sMessageBox == null)
                    {
                        sMessageBox = new WeldavikMessageBox();
                        sMessageBoxInitialized = true;
                    }
                }
            }

            return sMessageBox;

        }
        #endregion IWeldavikMessageBox instance

        #region DeprecatedGitRevisionHandling
        private IDirectories m_weldavikDirectories = null;

        private IDeprecatedGitRevisionHandling m_DeprecatedGitRevisionHandling = null;
        private bool m_DeprecatedGitRevisionHandlingInitialized = false;

        /// <summary>
        /// Needs m_Backup and m_weldavikDirectories to be set, so it is only valid after
        /// vStartAutomaticBackups has built the backup manager.
        /// </summary>
        internal virtual IDeprecatedGitRevisionHandling DeprecatedGitRevisionHandlingInstance
        {
            get
            {
                if (!m_DeprecatedGitRevisionHandlingInitialized || m_DeprecatedGitRevisionHandling == null)
                {
                    lock (m_Lock_DeprecatedGitRevisionHandlingInstance)
                    {
                        if (!m_DeprecatedGitRevisionHandlingInitialized || m_DeprecatedGitRevisionHandling == null)
                        {
                            // Built from the logger, the host's directories, the project and user
                            // paths of m_Backup, and this plugin. Failures propagate to the
                            // caller, where vStartAutomaticBackups records error 2.
                            m_DeprecatedGitRevisionHandling = new DeprecatedGitRevisionHandling(
                                LogInstance, m_weldavikDirectories, m_Backup.ProjectPath, m_Backup.UserPath, this);
                            m_DeprecatedGitRevisionHandlingInitialized = true;
                        }
                    }
                }

                return m_DeprecatedGitRevisionHandling;
            }
        }

        private object m_Lock_DeprecatedGitRevisionHandlingInstance = new object();
        #endregion DeprecatedGitRevisionHandling

        #region AutomaticBackupsUI
        private IAutomaticBackupsUI m_AutomaticBackupsUI = null;
        private bool m_AutomaticBackupsUIInitialized = false;

        private IAutomaticBackupsUI AutomaticBackupsUIInstance
        {
            get
            {
                if (!m_AutomaticBackupsUIInitialized || m_AutomaticBackupsUI == null)
                {
                    lock (m_Lock_AutomaticBackupsUI)
                    {
                        if (!m_AutomaticBackupsUIInitialized || m_AutomaticBackupsUI == null)
                        {
                            // Receives m_Backup and whether startup failed, both captured at first
                            // use. Later changes reach the dialog only after ResetInstance clears
                            // the flag.
                            this.m_AutomaticBackupsUI = new AutomaticBackupsUI(
                                this.m_localization, m_Backup, (this.m_iErrorOnStart > 0));
                            m_AutomaticBackupsUIInitialized = true;
                        }
                    }
                }

                return this.m_AutomaticBackupsUI;
            }
        }

        private object m_Lock_AutomaticBackupsUI = new object();
        #endregion AutomaticBackupsUI

        #region methods
        /**************************************************
        *
        *     P U B L I C    M E T H O D S  
        *
        **************************************************
        */
        private void ResetInstance()
        {
            m_sRegKey = null;
            m_boArchivingInProgress = false;
            m_boTrackUser = false;

            m_localization = null;

            m_iErrorOnStart = 0;

            m_Initialized = false;

            m_LogInitialized = false;
            m_FileSystemInitialized = false;
            sMessageBoxInitialized = false;
            m_DeprecatedGitRevisionHandlingInitialized = false;
            m_AutomaticBackupsUIInitialized = false;

            m_Backup = null;
            // The filter pairs a label with its patterns, separated by '|'. It offers three
            // choices, with the drawing and document formats listed first.
            m_OpenFileDialog = new WeldavikOpenFileDialog
            {
                Multiselect = false,
                AddExtension = true,
                Filter = "DWG, DXF, IFC, ZIP, PDF|*.dwg; *.dxf; *.ifc; *.zip; *.pdf|3DS, CFI, VEC|*.3ds;*.cfi;*.vec|All files (*.*)|*.*",
            };
        }

        /// <summary>
        /// Exceptions inside the try are caught and at most logged. The caller learns of a failure
        /// only through m_Initialized staying false and through m_iErrorOnStart.
        /// </summary>
        public void vStartAutomaticBackups(IDirectories weldavikDirectories, ILocalization localization, IGitLocation gitLocation, string registryKey)
        {
            if (m_ResetOnStartup)
            {
                ResetInstance();
            }

            try
            {
                // Parameter Check
                if (weldavikDirectories == null)
                {
                    throw new System.ArgumentNullException("weldavikDirectories", "Weldavik directories must not be null.");
                }

                if (localization == null)
                {
                    throw new System.ArgumentNullException("localization", "Localization must not be null.");
                }

                if (string.IsNullOrWhiteSpace(registryKey))
                {
                    throw new System.ArgumentNullException("registryKey", "No information about windows registry key.");
                }

                // Init of member fields
                m_weldavikDirectories = weldavikDirectories;

                m_localization = localization;

                m_sRegKey = registryKey;

                // Init of directory fields
                var userDirectory = weldavikDirectories.userDirectories().FirstOrDefault();
                if (string.IsNullOrWhiteSpace(userDirectory))
                {
                    throw new System.ArgumentException("WeldavikFile contains no information about user directory.", "weldavikDirectories");
                }
                userDirectory = ClrLib.Str.sStripLastSlash(userDirectory);
                // Checked again after sStripLastSlash, because the stripped value is the one used
                // from here on.
                if (string.IsNullOrWhiteSpace(userDirectory))
                {
                    throw new System.ArgumentException("WeldavikFile contains no information about user directory.", "weldavikDirectories");
                }
                if (!System.IO.Directory.Exists(userDirectory))
                {
                    throw new System.ArgumentException($"User directory '{userDirectory}' does not exist.", "weldavikDirectories");
                }

                // Logging becomes available only from here on; an exception thrown before this
                // point is not logged.
                m_LogPath = userDirectory;

                LogHelper.log("vStartAutomaticBackups", $"begin");

                var projectDirectory = weldavikDirectories.projectDirectory();
                if (string.IsNullOrWhiteSpace(projectDirectory))
                {
                    throw new System.ArgumentException("WeldavikFile contains no information about project directory.", "weldavikDirectories");
                }
                projectDirectory = ClrLib.Str.sStripLastSlash(projectDirectory);
                if (string.IsNullOrWhiteSpace(projectDirectory))
                {
                    throw new System.ArgumentException("WeldavikFile contains no information about project directory.", "weldavikDirectories");
                }
                if (!System.IO.Directory.Exists(projectDirectory))
                {
                    throw new System.ArgumentException($"Project directory '{projectDirectory}' does not exist.", "weldavikDirectories");
                }

                // Init of Backup manager
                m_Backup = new Backup(LogInstance, this, GetMessageBoxSingleton(), m_localization, projectDirectory, userDirectory, FileSystemInstance.IsNetworkPath(projectDirectory));

                try
                {
                    // This must happen before the revision handling is built below. A null
                    // gitLocation also fails here and is recorded as error 3; the method then
                    // returns without setting m_Initialized.
                    Archiver.Domain.Configuration.Instance.PATH_TO_GIT_EXE = gitLocation.PathToGitExe;
                }
                catch (System.Exception ex)
                {
                    m_iErrorOnStart = 3;
                    LogHelper.log("vStartAutomaticBackups", $"ERROR 3: Failed while searching for git.exe:\n{ex.ToString()}");
                    return;
                }

                // Settings live under the caller's key plus a MelvoRio subkey, e.g.
                // "Software\Host" becomes "Software\Host\MelvoRio".
                var strRegPath = $"{m_sRegKey}\\{"MelvoRio"}";

                //get settings
                var runAutomaticBackup = RegistryUtils.GetFromCurrentUser(strRegPath, "RunAutomaticBackup");
                // A missing value means automatic backups are on and user tracking is off.
                // Convert.ToBoolean accepts only "True" or "False" in any case, so a stored "1"
                // throws FormatException, which ends startup through the outer catch.
                var strAutomaticBackups = runAutomaticBackup ?? "True";
                m_Backup.boRunAutoRevision = System.Convert.ToBoolean(strAutomaticBackups);

                var trackUser = RegistryUtils.GetFromCurrentUser(strRegPath, "TrackUser");
                var strTrackUser = trackUser ?? "False";
                m_boTrackUser = System.Convert.ToBoolean(strTrackUser);


                try
                {
                    // Reading the property forces the lazy creation now, so a failure is recorded
                    // as error 2 at startup instead of surfacing during a later backup.
                    var rh = DeprecatedGitRevisionHandlingInstance; //just get rid of "variable not used" warning
                    LogHelper.log("vStartAutomaticBackups", $"RevisionedBackup initialized.");
                }
                catch (System.Exception ex)
                {
                    LogHelper.log("vStartAutomaticBackups", $"Error: Failed trying to create repositories for project in {projectDirectory} and user in {userDirectory}:\n{ex.ToString()}");
                    m_iErrorOnStart = 2;
                    return;
                }

                // Git refuses to change the index while index.lock exists, so a leftover one is
                // deleted before the first backup.
                vRemoveLockFile();

                // A first autobackup is made only when automatic revisions are on and the
                // repository has no revision yet.
                if (m_iErrorOnStart == 0 && m_Backup.boRunAutoRevision && !DeprecatedGitRevisionHandlingInstance.GetAllRevisions().Any())
                {
                    //no revision found so an autobackup needs to be created
                    m_Backup.boBackup("Autobackup", string.Empty);
                }

                m_Initialized = true;
            }
            catch (System.Exception ex)
            {
                // The m_LogPath test keeps LogInstance from throwing inside this handler when
                // startup failed before logging was set up.
                if (!string.IsNullOrWhiteSpace(this.m_LogPath) && this.LogInstance != null)
                {
                    LogHelper.log("vStartAutomaticBackups", $"Error during startup of archiver: {ex.ToString()}");
                }
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(this.m_LogPath) && this.LogInstance != null)
                {
                    LogHelper.log("vStartAutomaticBackups", $"end");
                }
            }
        }

        public void vAutomaticBackupsUI(ArchiverNetInterface archiverBridge)
        {

            try
            {
                // If startup failed before m_LogPath was set, this line already throws. The
                // handler's own logging then throws as well and is swallowed, so nothing is shown
                // to the user.
                LogInstance.Info("-------------  AutomaticBackupsUI  -----------------");

                if (archiverBridge == null)
                {
                    throw new System.ArgumentNullException("iWeldavikPmnBackupWeldavik");
                }

                this.m_archiverBridge = archiverBridge;

                string errorMsg = null;
                // Codes 1 and 3 report that Git wasn't found, and codes 2, 4, 5 and 6 report that
                // the repository couldn't be set up. Code 0 and unknown codes open the settings
                // dialog.
                switch (this.m_iErrorOnStart)
                {
                    case 0:
                        errorMsg = null;
                        break;
                    case 1:
                    case 3:
                        errorMsg = $"{this.m_localization.localize("Archiver", "MessageBox_FailedToLocateGit")}{Environment.NewLine}{this.m_localization.localize("Archiver", "MessageBox_UnableToCreateOrRestore")}";
                        break;
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                        errorMsg = $"{this.m_localization.localize("Archiver", "MessageBox_FailedToInitiateRepository")}{Environment.NewLine}{this.m_localization.localize("Archiver", "MessageBox_UnableToCreateOrRestore")}";
                        break;
                    default:
                        errorMsg = null;
                        break;
                }

                if (errorMsg != null)
                {
                    LogInstance.Error(errorMsg);

                    GetMessageBoxSingleton().Show(errorMsg);
                    return;
                }

                // The dialog is parented to the host process's main window. Settings are written
                // to the registry only when it closes with OK.
                var dialogResult = AutomaticBackupsUIInstance.ShowDialog(new ClrLib.WindowsWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle));
                if (dialogResult == DialogResult.OK)
                {
                    this.vSaveRegKey();
                }
            }
            catch (System.Exception ex)
            {
                try
                {
                    LogInstance.Error("Error during opening of settings dialog: " + ex.ToString());
                }
                catch (System.Exception) { }
            }
            finally
            {
                // The bridge is held only while the dialog is open, and is cleared even when
                // opening it fails.
                this.m_archiverBridge = null;
            }
        }

        //does the backup only if 
        //   - archive is initialized and 
        //   - no other backup is running and
        //   - the last backup dates back more than an hour in the past [unless boDoAlways is true]
        public void vAutoBackup(bool boDoAlways)
        {
            if (!m_boArchivingInProgress && m_Initialized)
            {
                m_boArchivingInProgress = true;
                // The flag is set before the thread starts, so a second call in the meantime
                // returns at once.
                var t = new Thread(() =>
                {
                    try
                    {
                        if (DeprecatedGitRevisionHandlingInstance != null)
                        {
                            //prevent autobackup being done more then once an hour
                            Revision rh = DeprecatedGitRevisionHandlingInstance.GetRevisionHead();
                            // With no head revision nothing is backed up here, even with
                            // boDoAlways; the first backup has to come from startup.
                            if (rh != null && m_Backup.boRunAutoRevision)
                            {
                                // Example: a head created 1 h 15 min ago gives 1.25 > 1, so a
                                // backup runs. One created 50 min ago gives about 0.83 and is
                                // skipped unless boDoAlways is true.
                                if (boDoAlways || (DateTime.Now - rh.CreationTime).TotalHours > 1)
                                {
                                    m_Backup.boBackup("Autobackup", "");
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        try
                        {
                            LogInstance.Error($"Error: {ex.Message}");
                        }
                        catch (System.Exception) { }
                    }

                    // Also reached after an exception, since the handler above never rethrows.
                    m_boArchivingInProgress = false;
                });
                t.Start();
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. Like the automatic path, it is skipped when
        /// automatic revisions are off or a backup is already running.
        /// </summary>
        public void vDoBackup(string name, string description)
        {
            if (!m_Initialized)
            {
                return;
            }

            if (!m_Backup.boRunAutoRevision)
            {
                return;
            }

            if (m_boArchivingInProgress)
            {
                return;
            }

            m_boArchivingInProgress = true;
            try
            {
                m_Backup.boBackup(name, description); //do another backup with the new name
            }
            catch (System.Exception ex)
            {
                try
                {
                    LogInstance.Error($"Error: {ex.Message}");
                }
                catch (System.Exception) { }
            }

            m_boArchivingInProgress = false;
        }

        public void vCopyFilesIntoPrj()
        {
            m_OpenFileDialog.Title = m_localization.localize("Archiver", "Dialog_Title_SelectFileCopyToProjectDir");
            m_OpenFileDialog.InitialDirectory = $"{m_Backup.ProjectPath}\\backup\\";

            if (m_OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var msg = string.Empty;
                try
                {
                    // ZIP file selected
                    string fileName = this.m_OpenFileDialog.FileName;
                    // A ZIP is unpacked into the project directory instead of being copied. The
                    // return still runs the finally block, which shows the message.
                    if (fileName.EndsWith("zip", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var zs = new ClrLib.ZipSystem();
                        zs.vLoad(fileName);
                        zs.vExtract(m_Backup.ProjectPath);
                        msg = $"{fileName}{Environment.NewLine}{this.m_localization.localize("Archiver", "MessageBox_HasBeenUnzippedInto")}{Environment.NewLine}{m_Backup.ProjectPath}";
                        return;
                    }

                    var targetPath = Path.Combine(m_Backup.ProjectPath, $"{Str.sFilenameFromPath(fileName)}");

                    // if the target file already exists add new datetime to file name
                    if (File.Exists(targetPath))
                    {
                        // On a name clash the current time is added, e.g. plan.dwg becomes
                        // plan_<yyyyMMdd>_<HHmm>.dwg. File.Copy doesn't overwrite, so a second
                        // copy within the same minute fails and shows the failure message.
                        targetPath = Path.Combine(m_Backup.ProjectPath, $"{Path.GetFileNameWithoutExtension(targetPath)}{DateTime.Now.ToString("_yyyyMMdd_HHmm")}{Path.GetExtension(targetPath)}");
                    }

                    System.IO.File.Copy(fileName, targetPath);
                    msg = $"{fileName}{Environment.NewLine}{this.m_localization.localize("Archiver", "MessageBox_HasBeenCopiedTo")}{Environment.NewLine}{targetPath}";
                }
                catch (System.Exception)
                {
                    msg = m_localization.localize("Archiver", "MessageBox_FailedToCopyFile");
                }
                finally
                {
                    // Shown for success and failure alike.
                    GetMessageBoxSingleton().Show(msg);
                }
            }
        }
        #endregion

        #region helpers
        /** /
        **************************************************
        *
        *     H E L P E R S
        *
        **************************************************
        */
        /// <summary>
        /// Also the top-level folders that a restore leaves alone.
        /// </summary>
        internal static IEnumerable<string> sSubDirsToSkip = new List<string>{
            @".git",
            @"backup",
            @"offline",
            @"archiv",
            @"tmpsup",
            $@"bsp{Environment.GetEnvironmentVariable("USERNAME")}"
        };

        /// <summary>
        /// Recursive: directories named in sSubDirsToSkip are skipped at every depth, not only at
        /// the top, using an exact, case-sensitive name match. Any error shows the exception text
        /// and returns the files gathered so far.
        /// </summary>
        private static IEnumerable<string> GetFilesFromDir(string dir)
        {
            var allFiles = new List<string>();
            try
            {
                var allDirs = Directory
                    .GetDirectories(dir)
                    .Where(d => !sSubDirsToSkip.Contains(Str.sFilenameFromPath(d)))
                ;
                foreach (var di in allDirs)
                {
                    allFiles.AddRange(GetFilesFromDir(di));
                }

                allFiles.AddRange(Directory.GetFiles(dir));
            }
            catch (Exception e)
            {
                GetMessageBoxSingleton().Show(e.ToString());
            }

            return allFiles.ToArray();
        }

        private void vRemoveLockFile()
        {
            var sTrash = System.IO.Path.Combine(m_Backup.ProjectPath, ".git", "index.lock");
            if (System.IO.File.Exists(sTrash))
            {
                var sMsg = $"Git lock file removed: {sTrash}";
                try
                {
                    // Clears the read-only attribute first, because File.Delete fails on read-only
                    // files. Success or failure is only logged.
                    System.IO.File.SetAttributes(sTrash, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(sTrash);
                }
                catch (System.Exception ex)
                {
                    sMsg = $"Unable to remove Git lock file ('{sTrash}'): {ex.ToString()}";
                }

                LogInstance.Info($"{sMsg}");
            }
        }

        private void vSaveRegKey()
        {
            // Writes "True" or "False" via bool.ToString, the form the startup code reads back.
            // Does nothing before startup has stored a key and built m_Backup.
            if (string.IsNullOrWhiteSpace(m_sRegKey) || m_Backup == null)
            {
                return;
            }

            var strRegPath = $"{m_sRegKey}\\{"MelvoRio"}";
            RegistryUtils.SetToCurrentUserSubTree(strRegPath, "RunAutomaticBackup", m_Backup.boRunAutoRevision.ToString());
            RegistryUtils.SetToCurrentUserSubTree(strRegPath, "TrackUser", m_boTrackUser.ToString());
        }

        private static bool boFileLocked(System.IO.IOException exception)
        {
            // The low 16 bits of the HRESULT hold the Win32 error code: 32 is a sharing violation
            // and 33 a lock violation. For example, 0x80070020 & 0xffff gives 0x20, which is 32.
            int errorCode = Marshal.GetHRForException(exception) & 0xffff;
            return errorCode == 32 || errorCode == 33;
        }

        //returns true if no file is locked, possibly after the user clicked retry.
        internal virtual bool boCheckForLockedFiles()
        {
            var tNames = new List<string>();
            //find all locked files and collect the names
            foreach (var fileName in GetFilesFromDir(m_Backup.ProjectPath))
            {
                try
                {
                    // Opening a file for read and write fails while another process holds it open
                    // without sharing. A read-only file is opened for read, which fails the same way.
                    var access = File.GetAttributes(fileName).HasFlag(FileAttributes.ReadOnly) ? FileAccess.Read : FileAccess.ReadWrite;
                    using (FileStream _ = System.IO.File.Open(fileName, FileMode.Open, access))
                    { }
                }
                catch (System.IO.IOException ex)
                {
                    // Other IO errors, such as a missing file, are rethrown to the caller.
                    if (!boFileLocked(ex))
                    {
                        throw;
                    }

                    // Every name except the first carries a leading ", ", so joining with an empty
                    // separator below yields "a.dwg, b.dwg".
                    tNames.Add((tNames.Any() ? ", " : "") + fileName);
                }
            }

            if (tNames.Any())
            {
                LogInstance.Info($"{tNames.Count} locked file(s) found.");

                // The singular or plural ending is chosen by the number of locked files.
                var sMsg =
                    tNames.Count > 1
                    ? $"{m_localization.localize("Archiver", "MessageBox_CannotRestore")}{string.Join(string.Empty, tNames.ToArray())}{m_localization.localize("Archiver", "MessageBox_FilesUsedOtherProgram")}"
                    : $"{m_localization.localize("Archiver", "MessageBox_CannotRestore")}{string.Join(string.Empty, tNames.ToArray())}{m_localization.localize("Archiver", "MessageBox_FileUsedOtherProgram")}";

                var mbDialogResult = GetMessageBoxSingleton().Show(sMsg, $"{m_localization.localize("Archiver", "")}", MessageBoxButtons.RetryCancel);

                // Retry rescans the whole project from the start, and Cancel returns false; each
                // retry adds one level of recursion.
                return mbDialogResult == System.Windows.Forms.DialogResult.Retry
                    ? boCheckForLockedFiles()
                    : false
                    ;
            }

            LogInstance.Info("No locked file(s) found.");

            return true;
        }
        #endregion helpers

        #region IDisposable implementation
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed objects are released only on the Dispose() path; the finalizer path just marks
        /// the object as disposed. The check at the top makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool amICalledFromDispose)
        {
            if (m_IAmDisposed)
            {
                return;
            }

            if (amICalledFromDispose)
            {
                if (m_Backup != null)
                {
                    this.m_Backup.Dispose();
                    this.m_Backup = null;
                }

                if (this.m_AutomaticBackupsUIInitialized)
                {
                    this.m_AutomaticBackupsUI.Dispose();
                    this.m_AutomaticBackupsUI = null;
                    this.m_AutomaticBackupsUIInitialized = false;
                    this.m_Lock_AutomaticBackupsUI = null;
                }
            }

            m_IAmDisposed = true;
        }
        #endregion IDisposable implementation
    }
}
