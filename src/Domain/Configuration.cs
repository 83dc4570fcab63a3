/*
 * Lazily builds one shared Configuration and derives the path of the archiver ignore file from the
 * configurations directory that the bridge's Directories instance provides.
 */
using System.IO;

using weldavik.bridge;

using ClrLib.Logging.Intf;

namespace Archiver.Domain
{
  /// <summary>
  /// Singelton
  /// </summary>
  public class Configuration
  {
    private static Configuration sInstance;
    private static bool sInstanceCreated = false;
    private static readonly object sLock_Instance = new object();
    private static IDirectories sDirectories;

    /// <summary>
    /// Singelton<see cref="Configuration"/>
    /// </summary>
    public static Configuration Instance
    {
      get
      {
        // The outer check avoids taking the lock once the instance exists. The inner check stops
        // two threads that both passed the outer check from creating it twice.
        if (!sInstanceCreated)
        {
          lock (sLock_Instance)
          {
            if (!sInstanceCreated)
            {
              // The directories source is fetched only while it is still null, and nothing in this
              // class assigns it elsewhere.
              if (sDirectories == null)
              {
                sDirectories = weldavik.bridge.Directories.instance();
              }
              sInstance = new Configuration(sDirectories);

              sInstanceCreated = true;
            }
          }
        }

        return sInstance;
      }
    }

    /// <summary>
    /// The constructor does not set this, so it stays null until a caller assigns it.
    /// </summary>
    public string PATH_TO_GIT_EXE { get; set; }

    public string IgnoreFile { get; }

    private Configuration(IDirectories directories)
    {
      // For example, a configurations directory of C:\cfg gives C:\cfg\Archiver\archiver.ignore.
      IgnoreFile =
        Path.Combine(directories.configurationsDirectory(), "Archiver", "archiver.ignore");
    }

  }
}
