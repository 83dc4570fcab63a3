// Stand-in for the maker's library ClrLib (served by no registry): git through the git executable.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using ClrLib.GIT.Intf;
using ClrLib.Interfaces;
using ClrLib.Logging.Intf;

namespace ClrLib.Interfaces
{
    public interface IGitRepos
    {
        /// <summary>
        /// Runs "git sGitArguments" in the repository folder and returns its output; throws when
        /// git fails.
        /// </summary>
        string sCommand(string sGitArguments);
    }

    public interface IProcessStarter
    {
        /// <summary>
        /// Runs a program to its end and returns its exit code.
        /// </summary>
        int iRun(string sFileName, string sArguments, string sWorkingDirectory, out string sOutput, out string sError);
    }
}

namespace ClrLib.System_wrappers
{
    public class ProcessStarter : IProcessStarter
    {
        public int iRun(string sFileName, string sArguments, string sWorkingDirectory, out string sOutput, out string sError)
        {
            var startInfo = new ProcessStartInfo(sFileName, sArguments)
            {
                WorkingDirectory = sWorkingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using (var process = Process.Start(startInfo))
            {
                var error = Task.Run(() => process.StandardError.ReadToEnd());
                sOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                sError = error.Result;
                return process.ExitCode;
            }
        }
    }
}

namespace ClrLib
{
    public class GitRepos : IGitRepos
    {
        private readonly LoggerInterface m_logger;
        private readonly string m_sPathToGitExe;
        private readonly string m_sRepositoryPath;
        private readonly IProcessStarter m_processStarter;

        /// <summary>
        /// The repository folder need not exist yet; the logger may be null.
        /// </summary>
        public GitRepos(LoggerInterface logger, string sPathToGitExe, string sRepositoryPath)
            : this(logger, sPathToGitExe, sRepositoryPath, new System_wrappers.ProcessStarter())
        {
        }

        internal GitRepos(LoggerInterface logger, string sPathToGitExe, string sRepositoryPath, IProcessStarter processStarter)
        {
            m_logger = logger;
            m_sPathToGitExe = sPathToGitExe;
            m_sRepositoryPath = sRepositoryPath;
            m_processStarter = processStarter;
        }

        public string sCommand(string sGitArguments)
        {
            string sOutput;
            string sError;
            if (iRun(sGitArguments, out sOutput, out sError) != 0)
            {
                throw new InvalidOperationException($"git {sGitArguments} failed in {m_sRepositoryPath}: {sError}");
            }
            return sOutput;
        }

        internal int iRun(string sGitArguments, out string sOutput, out string sError)
        {
            m_logger?.Info($"git {sGitArguments}");
            return m_processStarter.iRun(m_sPathToGitExe, sGitArguments, m_sRepositoryPath, out sOutput, out sError);
        }
    }
}

namespace ClrLib.GIT.Intf
{
    public interface IGitCommit
    {
        string Id { get; }
        DateTime Time { get; }
        string Comment { get; }
    }

    public interface IGitWrapper
    {
        /// <summary>
        /// Creates the repository when the folder has none and sets the committer and, when given,
        /// the ignore file.
        /// </summary>
        void ConfigDefaultSettings(string sIgnoreFile);

        /// <summary>
        /// Newest first; empty for a repository without commits.
        /// </summary>
        IList<IGitCommit> GetAllCommits();

        void ResetTo(string id);

        void CloneTo(string id, string targetDirectory);

        /// <summary>
        /// Commits every change, or none, and returns the new commit.
        /// </summary>
        IGitCommit Commit(string sComment);
    }
}

namespace ClrLib.GIT.Impl
{
    public class GitWrapper : IGitWrapper
    {
        private const string sLOG_FORMAT = "--format=%H%x1f%at%x1f%B%x1e";

        private readonly GitRepos m_gitRepos;
        private readonly string m_sRepositoryPath;

        public GitWrapper(string pathToGitExe, string repositoryPath, IProcessStarter processStarter, LoggerInterface logger = null)
        {
            m_sRepositoryPath = repositoryPath;
            m_gitRepos = new GitRepos(logger, pathToGitExe, repositoryPath, processStarter);
        }

        public void ConfigDefaultSettings(string sIgnoreFile)
        {
            if (!Directory.Exists(Path.Combine(m_sRepositoryPath, ".git")))
            {
                m_gitRepos.sCommand("init -q");
            }
            m_gitRepos.sCommand("config user.name Archiver");
            m_gitRepos.sCommand("config user.email archiver@localhost");
            if (sIgnoreFile != null)
            {
                m_gitRepos.sCommand($"config core.excludesFile \"{sIgnoreFile}\"");
            }
        }

        public IList<IGitCommit> GetAllCommits()
        {
            string sOutput;
            string sError;
            if (m_gitRepos.iRun("rev-parse -q --verify HEAD", out sOutput, out sError) != 0)
            {
                return new List<IGitCommit>();
            }
            return Log("log " + sLOG_FORMAT);
        }

        public void ResetTo(string id)
        {
            m_gitRepos.sCommand($"reset -q --hard {id}");
        }

        public void CloneTo(string id, string targetDirectory)
        {
            m_gitRepos.sCommand($"clone -q \"{m_sRepositoryPath}\" \"{targetDirectory}\"");
            m_gitRepos.sCommand($"-C \"{targetDirectory}\" reset -q --hard {id}");
        }

        public IGitCommit Commit(string sComment)
        {
            var sMessageFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(sMessageFile, sComment);
                m_gitRepos.sCommand("add -A");
                m_gitRepos.sCommand($"commit -q --allow-empty -F \"{sMessageFile}\"");
            }
            finally
            {
                File.Delete(sMessageFile);
            }
            return Log("log -1 " + sLOG_FORMAT).Single();
        }

        private IList<IGitCommit> Log(string sArguments)
        {
            return m_gitRepos.sCommand(sArguments)
                .Split(new[] { '\x1e' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(sEntry => sEntry.TrimStart('\n').Split('\x1f'))
                .Where(parts => parts.Length == 3)
                .Select(parts => (IGitCommit)new GitCommit(parts[0],
                    DateTimeOffset.FromUnixTimeSeconds(long.Parse(parts[1])).LocalDateTime, parts[2].TrimEnd('\n')))
                .ToList();
        }

        private class GitCommit : IGitCommit
        {
            public GitCommit(string id, DateTime time, string comment)
            {
                Id = id;
                Time = time;
                Comment = comment;
            }

            public string Id { get; }
            public DateTime Time { get; }
            public string Comment { get; }
        }
    }
}
