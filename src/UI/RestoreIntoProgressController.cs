/*
 * Restores one revision of a git repository into a separate folder as a plain file tree, in four
 * steps run one per vDoWorkStep call through the progress controller contract. The steps run in
 * order by currentStep: clear and create the target folder, clone the root repository into it,
 * hard-reset that clone to the revision, then delete its .git folder. Both git wrappers from the
 * constructor use the configured git executable path, one bound to the root folder and one to the
 * target.
 */
using System;
using System.IO;
using Archiver.Domain;
using Archiver.Infrastructure;
using ClrLib;
using ClrLib.Interfaces;
using ClrLib.Logging.Intf;
using ClrLib.System_wrappers;
using weldavik.bridge;

namespace Archiver.UI
{
	/// <summary>
	/// Restore project into a new loacation
	/// </summary>
	internal class RestoreIntoProgressController : IProgressBarController
	{
		/// <summary>
		/// Index of the next step to run, 0 to 3. vDoPreWork resets it, and it only advances after
		/// a step returns without throwing.
		/// </summary>
		private int currentStep;
		private string rootFolder;
		private string folderToRevertInto;
		private Revision revisionToRevert;

		private readonly LoggerInterface m_logger;
		private readonly ILocalization localization;
		private readonly IGitRepos gitRootRepo;
		private readonly IGitRepos gitRevertIntoRepo;
		private readonly IWeldavikMessageBox messageBox;

		/// <summary>
		/// Construtor.
		/// </summary>
		/// <param name="revision">Restore this revision</param>
		/// <param name="rootFolder">Restore from this location (projekt or OHD root folder)</param>
		/// <param name="folderWhereToRevert">Restore to this location</param>
		/// <param name="logger">Logger</param>
		/// <param name="localization">Localization</param>
		internal RestoreIntoProgressController(Revision revision, string rootFolder, string folderWhereToRevert, LoggerInterface logger, ILocalization localization)
		{
			this.revisionToRevert = revision;
			this.rootFolder = rootFolder;
			this.folderToRevertInto = folderWhereToRevert;
			this.m_logger = logger;
			this.localization = localization;

			this.gitRootRepo = GitReposFactory.Instance.CreateGitRepos(logger, Configuration.Instance.PATH_TO_GIT_EXE, this.rootFolder);
			this.gitRevertIntoRepo = GitReposFactory.Instance.CreateGitRepos(null, Configuration.Instance.PATH_TO_GIT_EXE, this.folderToRevertInto);

			this.messageBox = new WeldavikMessageBox();
		}

		/// <summary>
		/// Number of steps needed for restore.
		/// </summary>
		public int NrStepsTotal { get { return 4; } }

		/// <summary>
		/// Number of steps already done.
		/// </summary>
		public int NrStepsDone { get { return this.currentStep; } }

		/// <summary>
		/// Prepare restore.
		/// </summary>
		public void vDoPreWork()
		{
			this.currentStep = 0;
		}

		/// <summary>
		/// One restore step.
		/// </summary>
		public void vDoWorkStep()
		{
			try
			{
				// A failing step is logged and shown in a message box, and the increment is
				// skipped, so NrStepsDone stays at that step's index. A call after all four steps
				// throws into the same catch.
				switch (currentStep)
				{
					case 0:
					{
						setupTargetDirectory();
						break;
					}
					case 1:
					{
						cloneRootGitRepositoryIntoReverted();
						break;
					}
					case 2:
					{
						resetRevertedGitRepository();
						break;
					}
					case 3:
					{
						removeGitFolderInRevertedFolder();
						break;
					}
					default:
					{
						//it should never come to this
						throw new InvalidOperationException("All steps were done, this is an invalid call!");
					}
				}

				this.currentStep++;
			}
			catch (Exception e)
			{
				m_logger.Error(string.Format("Error: {0}", e.Message));
				this.messageBox.Show(this.localization.localize("Archiver", "MessageBox_FailedToRestoreProject"));
			}
		}

		private void setupTargetDirectory()
		{
			//eventually delete and create folderToRevertInto
			if (Directory.Exists(this.folderToRevertInto))
			{
				// The delete is recursive, so any earlier content of the target is lost. The
				// create below then always runs because the folder no longer exists.
				Directory.Delete(this.folderToRevertInto, true);
			}
			if (!Directory.Exists(this.folderToRevertInto))
			{
				Directory.CreateDirectory(this.folderToRevertInto);
			}
		}

		private void cloneRootGitRepositoryIntoReverted()
		{
			FileSystem fs = new FileSystem();
			if (fs.IsNetworkPath(rootFolder))
			{
				cloneRootGitRepositoryIntoRevertedNetwork();
			}
			else
			{
				cloneRootGitRepositoryIntoRevertedLocal();
			}
		}

		private void cloneRootGitRepositoryIntoRevertedLocal()
		{
			this.gitRootRepo.sCommand(string.Format("clone  \"{0}\" \"{1}\"", this.rootFolder, this.folderToRevertInto));
		}

		private void cloneRootGitRepositoryIntoRevertedNetwork()
		{
			// Network roots are cloned with --no-hardlinks, and backslashes become forward
			// slashes, so \\srv\share\prj is passed as //srv/share/prj.
			this.gitRootRepo.sCommand(string.Format("clone --no-hardlinks \"{0}\" \"{1}\"", this.rootFolder.Replace("\\", "/"), this.folderToRevertInto.Replace("\\", "/")));
		}

		private void resetRevertedGitRepository()
		{
			// Runs inside the fresh clone, so the working tree there matches the revision Id while
			// the root repository stays untouched.
			this.gitRevertIntoRepo.sCommand(string.Format("reset --hard {0}", this.revisionToRevert.Id));
		}

		private void removeGitFolderInRevertedFolder()
		{
			// Removing .git leaves only the restored files, not a repository. The step is skipped
			// when the folder is absent.
			string gitDirectory = Path.Combine(this.folderToRevertInto, ".git");
			if (Directory.Exists(gitDirectory))
			{
				var fileSystem = new FileSystem(m_logger);
				fileSystem.DeleteDirectoryIgnoringReadOnlyFiles(gitDirectory);
			}
		}

		/// <summary>
		/// Nothing to do yet.
		/// </summary>
		public void vDoPostWork()
		{

		}

		/// <summary>
		/// Text for one restore step.
		/// </summary>
		public string sGetTextStep(int indexCurrentWorkPiece)
		{
			// Labels follow the step order in vDoWorkStep, and any index outside 0 to 3 yields an
			// empty string.
			switch (indexCurrentWorkPiece)
			{
				case 0:
				{
					return "Create sub folder";
				}
				case 1:
				{
					return "Clone git directory";
				}
				case 2:
				{
					return "Reset git";
				}
				case 3:
				{
					return "Remove git folder";
				}
				default:
				{
					return string.Empty;
				}
			}
		}
	}
}
