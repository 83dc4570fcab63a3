/*
 * Passes each call of the module interface to a single BackupPlugin created with the module, so
 * all calls share that plugin's state.
 */
using System.Windows.Forms;
using ClrLib;
using weldavik.bridge;
using weldavik.bridge.csharp;
using Archiver.Domain;
using Archiver.Infrastructure;
using Archiver.Modules;
using Archiver.Util;

namespace weldavik.module.archiver
{
	public class ArchiverModule : ArchiverModuleInterface
	{
		private BackupPlugin m_backupPlugin = new BackupPlugin();

		public void AutoBackup(bool forceBackup)
		{
			m_backupPlugin.vAutoBackup(forceBackup);
		}

		public void AutomaticBackupsUI(ArchiverNetInterface archiverBridge)
		{
			m_backupPlugin.vAutomaticBackupsUI(archiverBridge);
		}

		public void CopyFilesIntoProjectDirectory()
		{
			m_backupPlugin.vCopyFilesIntoPrj();
		}

		public void DoBackup(string revisionName, string description)
		{
			m_backupPlugin.vDoBackup(revisionName, description);
		}

		public void StartAutomaticBackups(IDirectories              directories, 
		                                  ILocalization             localization,
		                                  string                    registryKey)
		{
			// Only this call builds extra input: a GitLocation over a new FileSystem and the given
			// directories, which resolves the path of git.exe for the plugin.
			m_backupPlugin.vStartAutomaticBackups(directories, localization,
			                                    new GitLocation(new FileSystem(), directories), registryKey);
		}
	}
}
