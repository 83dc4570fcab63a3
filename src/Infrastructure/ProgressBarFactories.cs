/*
 * Provides two lazily created shared factories: one builds progress-bar dialogs with a given
 * title, and the other builds the controller that drives restoring a revision into a folder. Each
 * singleton has its own flag and lock, so creating one never waits on the other.
 */
using ClrLib.Interfaces;
using ClrLib.Logging.Intf;
using weldavik.bridge;

namespace Archiver.Infrastructure
{
    public static class ProgressBarFactories
    {
        private class ProgressBarUiFactoryImpl : IProgressBarUiFactory
        {
            public ClrLib.Interfaces.IProgressBarUi CreateProgressBarUi(string dialogTitle)
            {
                return new ClrLib.Controls.ProgressBarUi(dialogTitle);
            }
        }

        private class ProgressBarControllerFactoryImpl : IProgressBarControllerFactory
        {
            /// <summary>
            /// Passes the revision, the content's root folder, the folder to restore into, the
            /// logger and the localization straight to RestoreIntoProgressController. The factory
            /// keeps no state, so one instance serves every request.
            /// </summary>
            public IProgressBarController CreateRevertRevisionIntoProgressBarController(Domain.Revision revision, string rootFolder, string folderWhereToRevert, LoggerInterface logger, ILocalization localization)
            {
                return new UI.RestoreIntoProgressController(revision, rootFolder, folderWhereToRevert, logger, localization);
            }
        }

        private static IProgressBarUiFactory sUiFactoryInstance = null;
        private static IProgressBarControllerFactory sControllerFactoryInstance = null;

        /// <summary>
        /// The flag is tested without the lock and again under sLockUiInstance, so concurrent first
        /// reads still create a single factory.
        /// </summary>
        public static IProgressBarUiFactory UIFactoryInstance
        {
            get
            {
                if (!sUiInstanceCreated)
                {
                    lock (sLockUiInstance)
                    {
                        if (!sUiInstanceCreated)
                        {
                            sUiFactoryInstance = new ProgressBarUiFactoryImpl();
                            sUiInstanceCreated = true;
                        }
                    }
                }

                return sUiFactoryInstance;
            }
        }
        private static bool sUiInstanceCreated = false;
        private static object sLockUiInstance = new object();

        /// <summary>
        /// Same pattern as UIFactoryInstance, with a separate flag and lock.
        /// </summary>
        public static IProgressBarControllerFactory ControllerFactoryInstance
        {
            get
            {
                if (!sControllerInstanceCreated)
                {
                    lock (sLockControllerInstance)
                    {
                        if (!sControllerInstanceCreated)
                        {
                            sControllerFactoryInstance = new ProgressBarControllerFactoryImpl();
                            sControllerInstanceCreated = true;
                        }
                    }
                }

                return sControllerFactoryInstance;
            }
        }
        private static bool sControllerInstanceCreated = false;
        private static object sLockControllerInstance = new object();
    }
}
