using ClrLib;
using weldavik.bridge;
using System.IO;

namespace Archiver.Util
{
	/// <summary>
	/// Class that encapsulates finding the Git utility.
	/// </summary>
	public class GitLocation : IGitLocation
	{
		private IFileSystem fileSystem;
		private IDirectories directories;

		/// <summary>
		/// Constructor that requires instances of FileSystem and Directories
		/// </summary>
		/// <param name="fileSystem">File system instance</param>
		/// <param name="directories">Directories instance</param>
		public GitLocation(IFileSystem fileSystem, IDirectories directories)
		{
			this.fileSystem = fileSystem;
			this.directories = directories;
		}

		/// <summary>
		/// Attempt to find the Git utility within an application directory.  The "External" directory of the .EXE directory should be checked, 
		/// and failing that, the "RevCtrl" directory of "sysDirectories".
		/// </summary>
		/// <returns>The path to the Git utility, or NULL if it could not be located.</returns>
		public virtual string PathToGitExe
		{
			get
			{
				// first search external; if not found search sys;
				string dirContainingRevCtrl = Path.Combine(Path.GetDirectoryName(directories.exeDirectory()), "External");
				if (dirContainingRevCtrl == null || !fileSystem.Exists(GetGitExePath(dirContainingRevCtrl)))
				{
					dirContainingRevCtrl = directories.directoryWithSubfolder(directories.sysDirectories(), "RevCtrl");
				}
				// if still not found fall back to the exe directory
				if (dirContainingRevCtrl == null || !fileSystem.Exists(GetGitExePath(dirContainingRevCtrl)))
				{
					dirContainingRevCtrl = directories.exeDirectory();
				}
				// Each candidate is checked for RevCtrl\bin\git.exe. The result is null when none
				// of the three locations has it, so callers must handle null.
				return dirContainingRevCtrl != null && fileSystem.Exists(GetGitExePath(dirContainingRevCtrl)) ? GetGitExePath(dirContainingRevCtrl) : null;
			}
		}

		private string GetGitExePath(string dirContainingRevCtrl)
		{
			return Path.Combine(new[] { Path.Combine(dirContainingRevCtrl, "RevCtrl", @"bin\git.exe") });
		}
	}
}
