/*
 * Creates a progress bar controller for reverting a revision from a root folder into another
 * folder, using the given logger and localization.
 */
using Archiver.Domain;

using ClrLib.Interfaces;
using ClrLib.Logging.Intf;

using weldavik.bridge;

namespace Archiver.Infrastructure
{
  public interface IProgressBarControllerFactory
  {
    IProgressBarController CreateRevertRevisionIntoProgressBarController(Revision revision,
      string rootFolder, string folderWhereToRevert, LoggerInterface logger,
      ILocalization localization);
  }
}
