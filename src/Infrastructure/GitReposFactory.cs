/*
 * Hands out one shared IGitReposFactory, which creates GitRepos objects and ClrLib Git wrappers
 * for a repository path; the instance is created lazily on the first read of Instance.
 */
using ClrLib;
using ClrLib.Interfaces;
using ClrLib.Logging.Intf;

namespace Archiver.Infrastructure
{


    public static class GitReposFactory
    {

        private class GitReposFactoryImpl : IGitReposFactory
        {
            public IGitRepos CreateGitRepos(LoggerInterface logger, string sPathToGitExe, string sPath)
            {
                return new GitRepos(logger, sPathToGitExe, sPath);
            }

            public ClrLib.GIT.Intf.IGitWrapper CreateGitWrapper(string pathToGitExe, string gitRepositoryPath, IProcessStarter processStarter, LoggerInterface logger = null)
            {
                return new ClrLib.GIT.Impl.GitWrapper(pathToGitExe, gitRepositoryPath, processStarter, logger);
            }
        }

        private static IGitReposFactory sInstance = null;
        
        /// <summary>
        /// Double-checked creation. The first test skips the lock once the instance exists; the
        /// second test, under the lock, keeps two racing first callers from each creating an
        /// instance.
        /// </summary>
        public static IGitReposFactory Instance
        {
            get
            {
                if (!sInstanceCreated)
                {
                    lock (sLockInstance)
                    {
                        if (!sInstanceCreated)
                        {
                            sInstance = new GitReposFactoryImpl();
                            sInstanceCreated = true;
                        }
                    }
                }

                return sInstance;
            }
        }

        private static bool sInstanceCreated = false;
        private static object sLockInstance = new object();
    }
}
