// Stand-in for the maker's library ClrLib (served by no registry): file system helpers.
using System.IO;
using System.IO.Compression;

using ClrLib.Logging.Intf;

namespace ClrLib
{
    public interface IFileSystem
    {
        bool Exists(string sPath);
        bool IsNetworkPath(string sPath);
    }

    public class FileSystem : IFileSystem
    {
        private readonly LoggerInterface m_logger;

        public FileSystem() { }

        public FileSystem(LoggerInterface logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// True for an existing file or folder.
        /// </summary>
        public bool Exists(string sPath)
        {
            return File.Exists(sPath) || Directory.Exists(sPath);
        }

        /// <summary>
        /// UNC paths (\\server\share or //server/share) are network paths.
        /// </summary>
        public bool IsNetworkPath(string sPath)
        {
            return sPath != null && (sPath.StartsWith(@"\\") || sPath.StartsWith("//"));
        }

        public void DeleteDirectoryIgnoringReadOnlyFiles(string sPath)
        {
            var dir = new DirectoryInfo(sPath);
            foreach (var info in dir.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                info.Attributes = FileAttributes.Normal;
            }
            dir.Delete(true);
            m_logger?.Info($"Deleted {sPath}");
        }
    }

    public static class Str
    {
        /// <summary>
        /// The last part of a path, after the last slash or backslash.
        /// </summary>
        public static string sFilenameFromPath(string sPath)
        {
            return sPath.Substring(sPath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        public static string sStripLastSlash(string sPath)
        {
            return sPath.EndsWith("/") || sPath.EndsWith("\\") ? sPath.Substring(0, sPath.Length - 1) : sPath;
        }

        /// <summary>
        /// Keeps the end of a text longer than iMaxLength, behind "...".
        /// </summary>
        public static string sShortenText(string sText, int iMaxLength)
        {
            return sText.Length <= iMaxLength ? sText : "..." + sText.Substring(sText.Length - iMaxLength + 3);
        }
    }

    /// <summary>
    /// Extracts a zip file, overwriting files that exist.
    /// </summary>
    public class ZipSystem
    {
        private string m_sZipFile;

        public void vLoad(string sZipFile)
        {
            m_sZipFile = sZipFile;
        }

        public void vExtract(string sTargetDir)
        {
            using (var archive = ZipFile.OpenRead(m_sZipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    var sTarget = Path.Combine(sTargetDir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(sTarget, true);
                    }
                }
            }
        }
    }
}
