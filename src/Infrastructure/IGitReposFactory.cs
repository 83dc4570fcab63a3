/*
 * Creates git repository objects and git command wrappers for a given git executable and path. The
 * wrapper's logger is optional and defaults to null.
 */
using ClrLib;
using ClrLib.GIT;
using ClrLib.GIT.Intf;
using ClrLib.Interfaces;
using ClrLib.Logging.Intf;

namespace Archiver.Infrastructure
{
  public interface IGitReposFactory
  {
    IGitRepos CreateGitRepos(LoggerInterface logger, string pathToGitExe, string path);
    IGitWrapper CreateGitWrapper(string pathToGitExe, string gitRepositoryPath,
      IProcessStarter processStarter, LoggerInterface logger = null);
  }
}
